using SelsaRen.Activation;
using SelsaRen.Activation.UI;
using SelsaRen.Common.Misc;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Activation;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Views.Data;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Main view model for view which extends base view
    /// </summary>
    public partial class MainViewModel : MonitorViewModelBase
    {
        #region Constants and Fields

        /// <summary>
        /// Collection of Dashboard alerts
        /// </summary>
        ThreadSafeObservableCollection<MonitorAlertView> m_alerts;

        /// <summary>
        /// Flag raised when server enable check box is checked/unchecked
        /// </summary>
        bool m_isServerEnabled;

        /// <summary>
        /// Holds value for the manage servers item is selected
        /// </summary>
        private bool m_isManageServersItemSelected;

        /// <summary>
        /// Holds value for the review alerts item is selected
        /// </summary>
        private bool m_isReviewAlertsItemSelected;

        /// <summary>
        /// Holds id for the currently selected viewmodel
        /// </summary>
        private Guid m_viewModelId;

        /// <summary>
        /// Width of the application when loaded.
        /// 0 if the same default values should be loaded.
        /// </summary>
        private double m_initialWidth;

        /// <summary>
        /// Height of the application when loaded.
        /// 0 if the same default values should be loaded.
        /// </summary>
        private double m_initialHeight;

        /// <summary>
        /// Flag raised when 24 hours button on the chart should be checked
        /// </summary>
        private bool m_is24HoursButtonChecked;

        /// <summary>
        /// Flag raised when 7 days button on the chart should be checked
        /// </summary>
        private bool m_is7DaysButtonChecked;

        /// <summary>
        /// Flag raised when 30 days button on the chart should be checked
        /// </summary>
        private bool m_is30DaysButtonChecked;

        /// <summary>
        /// Opens activation form
        /// </summary>
        private RelayCommand m_cmdActivateForm;

        /// <summary>
        /// Opens about form
        /// </summary>
        private RelayCommand m_cmdAboutForm;

        /// <summary>
        /// Command for getting updates
        /// </summary>
        private RelayCommand m_cmdGetUpdatesForm;

        /// <summary>
        /// Reloads the list of monitored servers
        /// </summary>
        private RelayCommand m_cmdRefreshData;

        /// <summary>
        /// Removes the monitored server from the list
        /// </summary>
        private RelayCommand m_cmdRemoveServer;

        /// <summary>
        /// Enables or disables the monitored server
        /// </summary>
        private RelayCommand m_cmdEnableDisableServer;

        /// <summary>
        /// Dictionary holding the list of all monitored databases
        /// for each monitored server
        /// </summary>
        private Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>> m_serverDatabasesDictionary;

        /// <summary>
        /// Collection of monitored servers
        /// </summary>
        private ThreadSafeObservableCollection<HierarchyItem> m_monitoredServers;

        /// <summary>
        /// Collection containing all server hierarchy item
        /// </summary>
        private ThreadSafeObservableCollection<HierarchyItem> m_allServersHierarchyItem;

        /// <summary>
        /// Collection of main control tabs
        /// </summary>
        private ThreadSafeObservableCollection<MainControlTab> m_mainControlTabs;

        /// <summary>
        /// Currently selected main control tab
        /// </summary>
        private MainControlTab m_selectedMainControlTab;

        /// <summary>
        /// Is a single server selected
        /// </summary>
        private bool m_isServerItemSelected;

        /// <summary>
        /// Currently selected hierarchy item
        /// </summary>
        private HierarchyItem m_selectedHierarchyItem;

        /// <summary>
        /// Notification type
        /// </summary>
        private NotificationType m_notificationType;

        /// <summary>
        /// Text of the notification
        /// </summary>
        private string m_notificationText;

        /// <summary>
        /// Applies made changes
        /// </summary>
        private RelayCommand m_cmdApplyChanges;

        /// <summary>
        /// Discards made changes
        /// </summary>
        private RelayCommand m_cmdDiscardChanges;

        /// <summary>
        /// View model to display for child objects inside wrapper panel
        /// </summary>
        MonitorViewModelBase m_childViewModel;

        /// <summary>
        /// Signalr connection
        /// </summary>
        HubConnection m_hubConnection;

        /// <summary>
        /// Server hub connection proxy
        /// </summary>
        IHubProxy m_serverHubProxy;

        /// <summary>
        /// Database hub connection proxy
        /// </summary>
        IHubProxy m_databaseHubProxy;

        /// <summary>
        /// Alert hub connection proxy
        /// </summary>
        IHubProxy m_alertHubProxy;

        /// <summary>
        /// Measurement hub connection proxy
        /// </summary>
        private IHubProxy m_measurementHubProxy;

        /// <summary>
        /// Measured value hub connection proxy
        /// </summary>
        private IHubProxy m_measuredValueHubProxy;

        /// <summary>
        /// Measurement config hub connection proxy
        /// </summary>
        private IHubProxy m_measurementConfigHubProxy;

        /// <summary>
        /// Maintenance period hub connection proxy
        /// </summary>
        private IHubProxy m_maintenancePeriodHubProxy;

        /// <summary>
        /// Command to open help page in browser
        /// </summary>
        private RelayCommand m_cmdOpenHelpPage;

        /// <summary>
        /// Command to open support center page in browser
        /// </summary>
        private RelayCommand m_cmdOpenSupportCenterPage;

        /// <summary>
        /// Command to open product page in browser
        /// </summary>
        private RelayCommand m_cmdOpenProductPage;

        /// <summary>
        /// Command to open contact us page in browser
        /// </summary>
        private RelayCommand m_cmdOpenContactUsPage;

        /// <summary>
        /// Command to open email client with prepopulated body text
        /// </summary>
        private RelayCommand m_cmdSendLogFile;

        /// <summary>
        /// Synchronizes switching of the child view model
        /// </summary>
        private object m_locker = new object();

        /// <summary>
        /// Dictionary of availiable measurement ids and corresponding measurements
        /// </summary>
        public static readonly Dictionary<Guid, MonitorMeasurement> m_measurementsDictionary =
            new Dictionary<Guid, MonitorMeasurement>();

        /// <summary>
        /// Message sent when the service location has changed
        /// </summary>
        public static readonly string MSG_SERVICE_CHANGED = "MSG_SERVICE_CHANGED";

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets alerts collection
        /// </summary>
        public ThreadSafeObservableCollection<MonitorAlertView> Alerts
        {
            get
            {
                return m_alerts;
            }
            set
            {
                m_alerts = value;
                RaisePropertyChanged(() => Alerts);
            }
        }

        /// <summary>
        /// Returns view model based on the type of selected hierarchy item
        /// </summary>
        /// <param name="value">Selected hierarchy item value</param>
        /// <returns>View model that should be created</returns>
        MonitorViewModelBase GetChildViewModel(HierarchyItem value)
        {
            // Returns null when nothing is selected, when a tab has no matching case, or when the
            // Overview, DatabasePerformance or QueryAnalyze tab is chosen for a server with no entry
            // in ServerDatabasesDictionary.
            if (value != null)
            {
                //all servers selected
                if (value is AllServersHierarchyItem)
                {
                    return new DashboardViewModel(ServerDatabasesDictionary);
                }

                //get currently selected one tab server
                var server = value.Model as MonitorServer;

                //universal chart view selected tab
                if (SelectedMainControlTab != null)
                {
                    switch (SelectedMainControlTab.TabType)
                    {
                        case MainControlTabType.Overview:
                            // A server whose databases have not been loaded yet has no key;
                            // Overview, DatabasePerformance and QueryAnalyze then return no view
                            // model.
                            if (ServerDatabasesDictionary.ContainsKey(server))
                            {
                                return new ServerOverviewViewModel(server, 
                                    ServerDatabasesDictionary[server],
                                    ChartsData.OverviewList);
                            }
                            break;
                        // The SystemPerformance and ServerPerformance charts pass null for the
                        // database list because they show server-wide data only.
                        case MainControlTabType.SystemPerformance:
                            return new UniversalChartViewModel(server, ChartsData.SysPerfList, null);
                        case MainControlTabType.ServerPerformance:
                            return new UniversalChartViewModel(server, ChartsData.ServerPerfList, null); 
                        case MainControlTabType.DatabasePerformance:
                            if (!ServerDatabasesDictionary.ContainsKey(server))
                            {
                                break;
                            }
                            return new UniversalChartViewModel(server, ChartsData.DbPerfList,
                                ServerDatabasesDictionary[server]);
                        case MainControlTabType.QueryAnalyze:
                            if (!ServerDatabasesDictionary.ContainsKey(server))
                            {
                                break;
                            }
                            return new QueryAnylizeViewModel(server, 
                                ServerDatabasesDictionary[server]);
                        case MainControlTabType.Custom:
                            // A custom tab shows its saved charts, with the server's databases
                            // when one of them is a database performance chart and they are
                            // loaded.
                            var customCharts = ApplicationOptions.Instance.LayoutOptions.CustomTabs
                                .First(tab => tab.TabName == SelectedMainControlTab.TabHeader).TabContent;
                            var databaseGuids = ChartsData.DbPerfList.SelectMany(c => c.MeasurementGuids);
                            return new UniversalChartViewModel(server, customCharts,
                                customCharts.Any(c => c.MeasurementGuids.Intersect(databaseGuids).Any())
                                    && ServerDatabasesDictionary.ContainsKey(server) ? ServerDatabasesDictionary[server] : null);
                    }
                } 
            }

            return null;
        }

        /// <summary>
        /// Creates new view model
        /// </summary>
        /// <param name="type">Type of view model to create</param>
        /// <returns>New view model instance</returns>
        MonitorViewModelBase CreateViewModel(Type type)
        {
            // Only the two button-driven view models can be created here; any other type yields
            // null, and SetSelectedItem then leaves the current child in place.
            if (type == typeof(ManageServersViewModel))
            {
                return new ManageServersViewModel();
            }

            if (type == typeof(AlertViewModel))
            {
                return new AlertViewModel();
            }

            return null;
        }

        /// <summary>
        /// Checks or unchecks check box for server enable/disable
        /// </summary>
        public bool IsServerEnabled
        {
            get { return m_isServerEnabled; }
            set
            {
                // With no server selected, the setter drops the value and raises no change, so the
                // check box binding snaps back to the stored value.
                if (SelectedHierarchyItem != null)
                {
                    m_isServerEnabled = value;
                    RaisePropertyChanged(() => IsServerEnabled);
                }
            }
        }

        /// <summary>
        /// Gets or sets value that indicated if the manage servers button should be selected
        /// </summary>
        public bool IsManageServersItemSelected
        {
            get
            {
                return m_isManageServersItemSelected;
            }
            set
            {
                SetSelectedItem(typeof(ManageServersViewModel), ref m_isManageServersItemSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets value that indicated if the review alerts button should be selected
        /// </summary>
        public bool IsReviewAlertsItemSelected
        {
            get
            {
                return m_isReviewAlertsItemSelected;
            }
            set
            {
                SetSelectedItem(typeof(AlertViewModel), ref m_isReviewAlertsItemSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets initial width of the application
        /// </summary>
        public double InitialWidth
        {
            get
            {
                return m_initialWidth;
            }
            set
            {
                m_initialWidth = value;
                RaisePropertyChanged(() => InitialWidth);
            }
        }

        /// <summary>
        /// Gets or sets initial height of the application
        /// </summary>
        public double InitialHeight
        {
            get
            {
                return m_initialHeight;
            }
            set
            {
                m_initialHeight = value;
                RaisePropertyChanged(() => InitialHeight);
            }
        }

        /// <summary>
        /// Gets value indicating if selected viewmodel is chart viewmodel
        /// </summary>
        public bool IsChartViewModelActive
        {
            get
            {
                return (ChildViewModel != null) &&
                    (ChildViewModel.GetType() == typeof(UniversalChartViewModel));
            }
        }

        /// <summary>
        /// Gets or sets value indicating if the 24 hours button should be checked
        /// </summary>
        public bool Is24HoursButtonChecked
        {
            get
            {
                return m_is24HoursButtonChecked;
            }
            set
            {
                m_is24HoursButtonChecked = value;
                RaisePropertyChanged(() => Is24HoursButtonChecked);
                RaisePropertyChanged(() => SelectedFilter);
                // The three range flags act as a radio group: setting one true clears the other
                // two. Setting one false clears nothing else, so SelectedFilter can fall back to
                // 1.
                if (value)
                {
                    Is30DaysButtonChecked = false;
                    Is7DaysButtonChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating if the 7 days button should be checked
        /// </summary>
        public bool Is7DaysButtonChecked
        {
            get
            {
                return m_is7DaysButtonChecked;
            }
            set
            {
                m_is7DaysButtonChecked = value;
                RaisePropertyChanged(() => Is7DaysButtonChecked);
                RaisePropertyChanged(() => SelectedFilter);
                if (value)
                {
                    Is30DaysButtonChecked = false;
                    Is24HoursButtonChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating if the 30 days button should be checked
        /// </summary>
        public bool Is30DaysButtonChecked
        {
            get
            {
                return m_is30DaysButtonChecked;
            }
            set
            {
                m_is30DaysButtonChecked = value;
                RaisePropertyChanged(() => Is30DaysButtonChecked);
                RaisePropertyChanged(() => SelectedFilter);
                if (value)
                {
                    Is24HoursButtonChecked = false;
                    Is7DaysButtonChecked = false;
                }
            }
        }

        /// <summary>
        /// Gets value indicating the selected frequency
        /// </summary>
        public string SelectedFilter
        {
            // This getter has side effects. Each read writes the chosen range in hours to the
            // options and saves them, and each button setter raises a change for it three times.
            // 24 hours = 24, 7 days = 7 × 24 = 168, 30 days = 30 × 24 = 720, and none checked = 1.
            get
            {
                if (Is24HoursButtonChecked)
                {
                    ApplicationOptions.Instance.LayoutOptions.ChartFilter = 24;
                    ApplicationOptions.Instance.Save();
                    return "24";
                }
                if (Is7DaysButtonChecked)
                {
                    ApplicationOptions.Instance.LayoutOptions.ChartFilter = 168;
                    ApplicationOptions.Instance.Save();
                    return "168";
                }
                if (Is30DaysButtonChecked)
                {
                    ApplicationOptions.Instance.LayoutOptions.ChartFilter = 720;
                    ApplicationOptions.Instance.Save();
                    return "720";
                }

                ApplicationOptions.Instance.LayoutOptions.ChartFilter = 1;
                ApplicationOptions.Instance.Save();
                return "1";
            }
        }

        /// <summary>
        /// Gets command for opening activation form
        /// </summary>
        public RelayCommand CmdActivateForm
        {
            get
            {
                if (m_cmdActivateForm == null)
                {
                    m_cmdActivateForm = new RelayCommand(() =>
                    {
                        ShowActivationForm();
                    });
                }
                return m_cmdActivateForm;
            }
        }

        /// <summary>
        /// Gets command for opening about form
        /// </summary>
        public RelayCommand CmdAboutForm
        {
            get
            {
                if (m_cmdAboutForm == null)
                {
                    m_cmdAboutForm = new RelayCommand(() =>
                    {
                        ShowAboutForm();
                    });
                }
                return m_cmdAboutForm;
            }
        }

        public RelayCommand CmdGetUpdatesForm
        {
            get
            {
                if (m_cmdGetUpdatesForm == null)
                {
                    m_cmdGetUpdatesForm = new RelayCommand(() =>
                    {
                        ShowUpdateForm();
                    });
                }
                return m_cmdGetUpdatesForm;
            }
        }
        #endregion

        /// <summary>
        /// Sets both radio buttons value to false
        /// </summary>
        public void UnselectAllButtons()
        {
            // The backing fields are written directly so that SetSelectedItem is skipped and no
            // view model load starts.
            m_isManageServersItemSelected = false;
            m_isReviewAlertsItemSelected = false;
            RaisePropertyChanged(() => IsManageServersItemSelected);
            RaisePropertyChanged(() => IsReviewAlertsItemSelected);
        }

        /// <summary>
        /// Sets selected value for radio buttons and loads appropriate view model
        /// </summary>
        /// <param name="type">Type of viewmodel that will be loaded</param>
        /// <param name="selectedItemValue">Sets value to radio buttons</param>
        /// <param name="value">Value to set to selected item</param>
        void SetSelectedItem(Type type, ref bool selectedItemValue, bool value)
        {
            // Nothing happens when the requested view model is already the current child, so
            // clicking the same button twice does not reload it.
            if (ChildViewModel == null || ChildViewModel.GetType() != type)
            {
                // Each request takes a new token. If a later selection replaces m_viewModelId
                // before the background work finishes, the stale result is cleaned up and dropped,
                // so the last request always wins.
                m_viewModelId = Guid.NewGuid();
                var processGuid = m_viewModelId;
                m_isManageServersItemSelected = false;
                m_isReviewAlertsItemSelected = false;
                // Both flags are cleared first, then only the flag passed by ref is set, which
                // keeps the two buttons mutually exclusive.
                selectedItemValue = value;
                var selectedValue = selectedItemValue;
                IsBusy = true;

                ExtendedAsyncWorkerHelper.CallAsyncUI(
                    (arg) =>
                    {
                        // Unchecking a button creates nothing, and the current child view model
                        // stays in place.
                        return selectedValue ? CreateViewModel(type) : null;
                    },
                    (arg) =>
                    {
                        if (processGuid != m_viewModelId)
                        {
                            IsBusy = false;

                            if (arg != null)
                            {
                                arg.Cleanup();
                            }

                            return;
                        }

                        if (arg != null)
                        {
                            ChildViewModel = arg;
                            // Clearing the tree selection makes a later click on the same server
                            // reach the SelectedHierarchyItem setter again, because that setter
                            // ignores an item equal to the current one.
                            SelectedHierarchyItem = null;
                        }

                        RaisePropertyChanged(() => IsManageServersItemSelected);
                        RaisePropertyChanged(() => IsReviewAlertsItemSelected);
                        RaisePropertyChanged(() => IsServerItemSelected);
                        IsBusy = false;
                    });
            }
        }

        /// <summary>
        /// Fills the list of main control tabs
        /// </summary>
        public void FillMainControlTabs()
        {
            MainControlTabs = new ThreadSafeObservableCollection<MainControlTab>();
            MainControlTabs.Add(
                new MainControlTab("Overview",
                    MainControlTabType.Overview,
                    Visibility.Visible
                    )
                );
            MainControlTabs.Add(
                new MainControlTab("System performance",
                    MainControlTabType.SystemPerformance,
                    Visibility.Visible
                    )
                );
            MainControlTabs.Add(
                new MainControlTab("SQL Server performance",
                    MainControlTabType.ServerPerformance,
                    Visibility.Visible
                    )
                );
            MainControlTabs.Add(
                new MainControlTab("Database performance",
                    MainControlTabType.DatabasePerformance,
                    Visibility.Visible
                    )
                );
            MainControlTabs.Add(
                new MainControlTab("Query performance",
                    MainControlTabType.QueryAnalyze,
                    Visibility.Visible
                    )
                );
            // Saved custom tabs that are not hidden follow the fixed tabs.
            foreach (var customTab in ApplicationOptions.Instance.LayoutOptions.CustomTabs.Where(tab => !tab.IsTabHidden))
            {
                AddNewCustomTab(customTab.TabName);
            }
            // Overview is selected first. The SelectedMainControlTab setter then starts loading a
            // child view model for the current hierarchy item.
            SelectedMainControlTab = MainControlTabs.ElementAt(0);

            RaisePropertyChanged(() => MainControlTabs);
        }

        /// <summary>
        /// Hides all main control tabs
        /// </summary>
        public void HideAllTabs()
        {
            foreach (var controlTab in MainControlTabs)
            {
                // Hidden keeps the tab's layout space. EnableDisableSystemTab uses Collapsed
                // instead for the system tab.
                controlTab.TabVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows all main control tabs
        /// </summary>
        public void ShowAllTabs()
        {
            foreach (var controlTab in MainControlTabs)
            {
                controlTab.TabVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds a user-defined (custom) tab with the given name to the main control tabs
        /// </summary>
        public void AddNewCustomTab(string tabName)
        {
            MainControlTabs.Add(new MainControlTab(tabName, MainControlTabType.Custom, Visibility.Visible));
        }

        /// <summary>
        /// Renames a custom tab; a changed tab that is selected is loaded again
        /// </summary>
        public void UpdateCustomTab(string originalTabName, string tabName, bool tabContentChanged)
        {
            var tab = MainControlTabs.FirstOrDefault(t => t.TabType == MainControlTabType.Custom && t.TabHeader == originalTabName);
            if (tab == null)
            {
                return;
            }
            tab.TabHeader = tabName;
            RaisePropertyChanged(() => MainControlTabs);
            if (tabContentChanged && tab == SelectedMainControlTab)
            {
                SelectedMainControlTab = tab;
            }
        }

        /// <summary>
        /// The user who logged in; null when nobody did
        /// </summary>
        public MonitorUser ActiveUser { get; set; }

        /// <summary>
        /// True when the user who logged in is an administrator
        /// </summary>
        public bool IsAdmin
        {
            get { return ActiveUser != null && ActiveUser.Role == SelsaRen.Monitor.Shared.CRD.Types.UserRole.Administrator; }
        }

        private string m_baselineConfigText;
        /// <summary>
        /// The baseline period of a server, as set by SetBaselineConfigText
        /// </summary>
        public string BaselineConfigText
        {
            get { return m_baselineConfigText; }
            set
            {
                m_baselineConfigText = value;
                RaisePropertyChanged(() => BaselineConfigText);
            }
        }

        /// <summary>
        /// Reads the server's baseline period from the service into BaselineConfigText
        /// </summary>
        public void SetBaselineConfigText(MonitorServer server)
        {
            var config = SelsaRen.Monitor.Communication.ClientCommunication.Instance.Invoke.GetBaselineConfigForServer(server.Id);
            BaselineConfigText = config == null || config.FromDate == null || config.ToDate == null
                ? Properties.GuiStrings.BaselinesAreNotConfigured
                : string.Format("{0:g} - {1:g}", config.FromDate.Value, config.ToDate.Value);
        }

        /// <summary>
        /// Shows activation form
        /// </summary>
        private void ShowActivationForm()
        {
            ActivationManager manager = GetActivationManager();

            // The version minor number is passed to the activation form. After the form closes,
            // the state is refreshed and the notification bar is hidden only if the product can
            // now run.
            ActivationForm.Show(
                App.MainWindow.GetWindow(),
                manager,
                null,
                ProductInfo.Version.Minor);

            if (manager.IsRunnable)
            {
                HideNotificationBar();
            }
        }

        /// <summary>
        /// Shows about form
        /// </summary>
        private void ShowAboutForm()
        {
            ActivationManager manager = GetActivationManager();
            AboutForm.Show(App.MainWindow.GetWindow(), manager, null);

            if (manager.IsRunnable)
            {
                HideNotificationBar();
            }
        }

        private void ShowUpdateForm()
        {
            ActivationManager manager = GetActivationManager();
            SelsaRen.Common.Misc.AutoUpdater.CheckForUpdates(null, manager.IsRunnable);
        }

        /// <summary>
        /// Checks and stores all activation info
        /// </summary>
        /// <returns></returns>
        public static ActivationManager GetActivationManager()
        {
            // Refresh runs on every call, so callers always see the current activation state of
            // the shared instance.
            MonitorActivation.Instance.Refresh();
            return MonitorActivation.Instance;
        }
    }
}
