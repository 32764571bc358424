/*
 * Describes one tab of a manage-servers view: a header string, a ManageServersControlTabType and a
 * Visibility. Only TabVisibility raises a change notification, so later changes to the header or
 * type reach no binding. The field starts Collapsed until the constructor assigns the given value.
 */
using System.Windows;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class ManageServersControlTab : NotifyPropertyChanged
    {
        #region Fields

        private Visibility m_tabVisibility = Visibility.Collapsed;

        #endregion

        #region Constructors

        public ManageServersControlTab(string tabHeader, ManageServersControlTabType tabType, Visibility visibility)
        {
            TabHeader = tabHeader;
            TabType = tabType;
            TabVisibility = visibility;
        }

        #endregion

        #region Properties

        public string TabHeader { get; set; }

        public ManageServersControlTabType TabType { get; set; }

        public Visibility TabVisibility
        {
            get { return m_tabVisibility; }
            set
            {
                m_tabVisibility = value;
                // Notifies on every assignment, even when the new value equals the old one.
                Notify<Visibility>(() => TabVisibility);
            }
        }

        #endregion
    }
}
