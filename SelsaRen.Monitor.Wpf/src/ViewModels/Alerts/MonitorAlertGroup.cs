/*
 * Groups alert rows under one caption and exposes a three-state ResolveAll for a group checkbox.
 * Items added through Add are watched, so a change to any item's Resolve re-raises ResolveAll.
 */
using System.Linq;
using SelsaRen.Monitor.Wpf.Helpers;
using System.ComponentModel;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.Alerts
{
    public class MonitorAlertGroup : NotifyPropertyChanged
    {
        /// <summary>
        /// Only the caption is taken from data; the item itself is not added.
        /// </summary>
        public MonitorAlertGroup(MonitorAlertViewData data)
        {
            Items = new ThreadSafeObservableCollection<MonitorAlertViewData>();
            Caption = data.Caption;
        }

        public ThreadSafeObservableCollection<MonitorAlertViewData> Items { get; private set; }

        public string Caption { get; set; }

        /// <summary>
        /// True when every item is marked resolved, which includes an empty group; false when none
        /// are; null when mixed. Setting null clears every item.
        /// </summary>
        public bool? ResolveAll
        {
            get
            {
                if(Items.All(p=>p.Resolve))
                {
                    return true;
                }

                if (Items.All(p => !p.Resolve))
                {
                    return false;
                }

                return null;
            }
            set
            {
                foreach (MonitorAlertViewData item in Items)
                {
                    item.Resolve = value.HasValue? value.Value:false;
                }
                Notify(() => ResolveAll);
            }
        }

        /// <summary>
        /// Subscribes before adding, so later Resolve changes update the group state.
        /// </summary>
        public void Add(MonitorAlertViewData data)
        {
            data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
            Items.AddNoNotify(data);
        }

        private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Resolve")
            {
                Notify(() => ResolveAll);
            }
        }
    }
}
