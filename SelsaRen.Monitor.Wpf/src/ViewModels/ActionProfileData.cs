/*
 * Holds an action profile for binding: its name and alert actions raise change notifications, and
 * editing the name marks the profile as modified. AlertActions and RemovedAlertActions are plain
 * lists whose changes raise no notification.
 */
using System;
using SelsaRen.Monitor.Shared.DotNet;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using System.ComponentModel.DataAnnotations;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class ActionProfileData : NotifyPropertyChanged
    {
        public Guid Id { get; set; }
        private string m_name;

        [Required]
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                // Marks the profile modified before notifying, so a binding on Modified sees the
                // new state; the flag is set even when the same name is assigned again.
                Modified = true;
                Notify(() => Name);
            }
        }

        private ObservableCollection<AlertActionData> m_alertActionsData;
        
        public ObservableCollection<AlertActionData> AlertActionsData 
        {
            get { return m_alertActionsData; }
            set
            {
                m_alertActionsData = value;
                Notify(() => AlertActionsData);
            }
        }

        public List<MonitorAlertAction> AlertActions { get; set; }
        public List<Guid> RemovedAlertActions { get; set; }      

        private bool m_modified = false;
        public bool Modified 
        {
            get { return m_modified; }
            set
            {
                m_modified = value;
                Notify(() => Modified);
            }
        }       
    }
}
