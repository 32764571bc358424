/*
 * Backs the server-management screen: it loads monitoring configurations from three SignalR hubs
 * into a tree of groups, tracks the selected tree item and the selected tab, and swaps in a child
 * view model for that tab's content. The constructor opens the hub connection, builds the four
 * tabs, and queues RefreshConfiguration. Selecting the first tab creates a Metrics child before
 * any data has arrived. Each refresh rebuilds Configurations and Groups and then restores the
 * selection by Id. A selection change updates or rebuilds the child, then shows only the tabs that
 * fit the item's type. Edits come back through each group's ConfigItemChanged event, which tells
 * the main view model whether there are saveable changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Administration;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using SelsaRen.Monitor.Wpf.Views.Data;
using Microsoft.AspNet.SignalR.Client;
using GalaSoft.MvvmLight.Threading;
using System.Windows;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class ManageServersViewModel : MonitorViewModelBase
    {
        /// <summary>
        /// The three proxies share m_hubConnection. They are set in InitializeSignalrHubs and used
        /// only by RefreshConfiguration, so if setup failed they stay null.
        /// </summary>
        private IHubProxy m_configProxy;
        private IHubProxy m_serverProxy;
        private IHubProxy m_measureProxy;
        
        private HubConnection m_hubConnection;

        /// <summary>
        /// The same instance is handed to the Metrics child through the Configurations setter, so
        /// both see the same entries.
        /// </summary>
        private ThreadSafeObservableCollection<MonitorConfigUI> m_configurations;
        private ConfigItem m_selectedConfigTreeItem;
        private ThreadSafeObservableCollection<ManageServersControlTab> m_manageServersControlTabs;
        private ManageServersControlTab m_selectedManageServersControlTab;
        private MonitorViewModelBase m_manageServersChildViewModel;

        public ManageServersViewModel()
        {
            // Groups must be non-null before FillManageServersControlTabs runs, because creating
            // the Metrics child there iterates Groups to subscribe it.
            Groups = new ThreadSafeObservableCollection<ConfigGroup>();

            // The proxies must exist before RefreshConfiguration is queued below, since it only
            // calls Invoke on them.
            InitializeSignalrHubs();

            FillManageServersControlTabs();

            // This is async void, so the constructor returns before the tree is loaded. It is started
            // on the UI thread (the constructor runs on a worker), so the tree items and the
            // CollectionViews they create belong to the thread that binds them.
            DispatcherHelper.CheckBeginInvokeOnUI(RefreshConfiguration);
        }

        /// <summary>
        /// This is an auto-property with no change notification; RefreshConfiguration raises
        /// PropertyChanged for it by hand after replacing it.
        /// </summary>
        public ThreadSafeObservableCollection<ConfigGroup> Groups { get; set; }

        public ThreadSafeObservableCollection<MonitorConfigUI> Configurations
        {
            get { return m_configurations; }
            set
            {
                // No PropertyChanged is raised here. Passing the collection on keeps a live
                // Metrics child reading the collection that RefreshConfiguration then fills.
                m_configurations = value;

                var metricsViewModel = ManageServersChildViewModel as MetricsViewModel;
                if (metricsViewModel != null)
                {
                    metricsViewModel.Configurations = m_configurations;
                }
            }
        }

        public ConfigItem SelectedConfigTreeItem
        {
            get
            {
                return m_selectedConfigTreeItem;
            }
            set
            {
                // The previous item is kept so that CreateChildViewModelForSelectedConfigItem can
                // compare Ids and skip rebuilding a child for the same item.
                var oldConfigItem = m_selectedConfigTreeItem;
                m_selectedConfigTreeItem = value;

                // A null selection, for example from a failed lookup in RefreshConfiguration,
                // falls back to the first group, so the selection is only null before the first
                // assignment.
                if (m_selectedConfigTreeItem == null)
                {
                    m_selectedConfigTreeItem = Groups[0];
                }

                CreateChildViewModelForSelectedConfigItem(oldConfigItem);

                // This runs after the child update. If the active tab becomes hidden, it reselects
                // Metrics, which replaces whatever child was just kept or built.
                SetTabVisibility();

                RaisePropertyChanged(() => SelectedConfigTreeItem);
            }
        }

        /// <summary>
        /// The main tree's item of the server selected in the config tree; for any other selection
        /// an item whose model is not a server
        /// </summary>
        public HierarchyItem SelectedHierarchyItem
        {
            get
            {
                // For any item that is not a ConfigServer, server is null, so the predicate fails
                // for every entry and a new wrapper is returned on each read. A server with no
                // matching main-tree item gets the same treatment.
                var server = m_selectedConfigTreeItem as ConfigServer;
                return ViewModelLocator.Main.MonitoredServers.FirstOrDefault(
                    i => server != null && i.Model is MonitorServer && (i.Model as MonitorServer).Id == server.Id)
                    ?? new HierarchyItem(m_selectedConfigTreeItem);
            }
        }

        public Visibility IsMachineSelected
        {
            get
            {
                // The check is an exact type comparison, so a subclass of ConfigMachine counts as
                // not selected. At most one of the three Is*Selected properties can be Visible at
                // a time.
                if (m_selectedConfigTreeItem == null ||
                    m_selectedConfigTreeItem.GetType() != typeof(ConfigMachine))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility IsServerSelected
        {
            get
            {
                if (m_selectedConfigTreeItem == null ||
                    m_selectedConfigTreeItem.GetType() != typeof(ConfigServer))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility IsDatabaseSelected
        {
            get
            {
                if (m_selectedConfigTreeItem == null ||
                    m_selectedConfigTreeItem.GetType() != typeof(ConfigDatabase))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        private void CreateChildViewModelForSelectedConfigItem(ConfigItem oldConfigItem)
        {
            // The Metrics child keeps its instance and only gets the new item. The other three are
            // rebuilt only when the Id changes, so reselecting the same item after a refresh keeps
            // their state.
            if (ManageServersChildViewModel is MetricsViewModel)
            {
                (ManageServersChildViewModel as MetricsViewModel).SelectedConfigTreeItem =
                    m_selectedConfigTreeItem;
            }
            else if (ManageServersChildViewModel is MaintenancePeriodViewModel)
            {
                if (oldConfigItem == null || oldConfigItem.Id != m_selectedConfigTreeItem.Id)
                {
                    ManageServersChildViewModel = new MaintenancePeriodViewModel(m_selectedConfigTreeItem);
                }
            }
            else if (ManageServersChildViewModel is ManageDatabasesViewModel)
            {
                if (oldConfigItem == null || oldConfigItem.Id != m_selectedConfigTreeItem.Id)
                {
                    ManageServersChildViewModel = new ManageDatabasesViewModel(m_selectedConfigTreeItem);
                    // The refresh restores the same Id, so when it sets the selection again the
                    // old and new Ids match and no second rebuild or refresh follows. If the item
                    // has vanished and its parent is chosen instead, the Id differs and one more
                    // rebuild and refresh happen.
                    RefreshConfiguration();
                }
            }
            else if (ManageServersChildViewModel is ManageDevicesViewModel)
            {
                // Devices belong to machines; for any other item SetTabVisibility below leaves
                // the tab.
                if (m_selectedConfigTreeItem is ConfigMachine &&
                    (oldConfigItem == null || oldConfigItem.Id != m_selectedConfigTreeItem.Id))
                {
                    ManageServersChildViewModel = new ManageDevicesViewModel(m_selectedConfigTreeItem);
                }
            }
        }

        private void SetTabVisibility()
        {
            if (IsServerSelected == Visibility.Visible)
            {
                // Select is used only for its side effect. ToList forces the otherwise deferred
                // query to run, and without it no visibility would change. Metrics is never
                // touched here, so it stays visible for every selection.
                ManageServersControlTabs.Where(i => i.TabType == ManageServersControlTabType.ManageDevices).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Collapsed;
                        return i;
                    }).ToList();

                ManageServersControlTabs.Where(
                        i =>
                            i.TabType == ManageServersControlTabType.MaintenancePeriod ||
                            i.TabType == ManageServersControlTabType.ManageDatabases).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Visible;
                        return i;
                    }).ToList();
            }
            else if (IsDatabaseSelected == Visibility.Visible)
            {
                ManageServersControlTabs.Where(i => i.TabType == ManageServersControlTabType.MaintenancePeriod ||
                                                    i.TabType == ManageServersControlTabType.ManageDevices).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Collapsed;
                        return i;
                    }).ToList();

                ManageServersControlTabs.Where(i => i.TabType == ManageServersControlTabType.ManageDatabases).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Visible;
                        return i;
                    }).ToList();
            }
            else if (IsMachineSelected == Visibility.Visible)
            {
                ManageServersControlTabs.Where(i => i.TabType == ManageServersControlTabType.MaintenancePeriod ||
                                                    i.TabType == ManageServersControlTabType.ManageDatabases).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Collapsed;
                        return i;
                    }).ToList();

                ManageServersControlTabs.Where(i => i.TabType == ManageServersControlTabType.ManageDevices).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Visible;
                        return i;
                    }).ToList();
            }
            else
            {
                // A group, or any item that is not a server, database or machine, leaves only the
                // Metrics tab.
                ManageServersControlTabs.Where(
                        i =>
                            i.TabType == ManageServersControlTabType.MaintenancePeriod ||
                            i.TabType == ManageServersControlTabType.ManageDatabases ||
                            i.TabType == ManageServersControlTabType.ManageDevices).
                    Select(i =>
                    {
                        i.TabVisibility = Visibility.Collapsed;
                        return i;
                    }).ToList();
            }

            // For example, with Manage devices open and a server then selected, the devices tab is
            // collapsed above, so Metrics at index 0 becomes the tab and a new Metrics child
            // replaces the devices one. A tab that stays visible is not reassigned, so its child
            // is kept.
            if (m_selectedManageServersControlTab == null ||
                m_selectedManageServersControlTab.TabVisibility != Visibility.Visible)
            {
                SelectedManageServersControlTab = ManageServersControlTabs.ElementAt(0);
            }
        }

        public async void RefreshConfiguration()
        {
            // The selection is captured before the awaits and before Groups is replaced, so it can
            // be found again by Id in the rebuilt tree.
            var lastSelectedObject = m_selectedConfigTreeItem;

            try
            {
                // The three hub calls run one after another. Any failure, including a null proxy,
                // skips the rest and lands in the catch below, leaving the previous tree in place.
                IEnumerable<MonitoredObjectsView> allObjects = await m_serverProxy.Invoke<IEnumerable<MonitoredObjectsView>>("GetAllObjects");

                IEnumerable<MonitorMeasurementConfig> configuration = await m_configProxy.Invoke<IEnumerable<MonitorMeasurementConfig>>("GetAllMonitorMeasurementConfigs");
                IEnumerable<MonitorMeasurement> measurements = await m_measureProxy.Invoke<IEnumerable<MonitorMeasurement>>("GetAllSupportedMeasurements");

                // Create a list of MonitorConfigUI from list of MonitorMeasurementConfig
                Configurations = new ThreadSafeObservableCollection<MonitorConfigUI>();
                // Each refresh builds fresh group objects. The tree items are new instances even
                // when their Ids match the earlier ones.
                Groups = new ThreadSafeObservableCollection<ConfigGroup>();

                foreach (MonitorMeasurementConfig config in configuration)
                {
                    var configUi = new MonitorConfigUI(config, allObjects, measurements);
                    Configurations.AddNoNotify(configUi);

                    // Groups are keyed by GroupId in order of first appearance, and the name comes
                    // from the first config seen. For example, configs with GroupIds 1, 2, 1 give
                    // two groups, and group 1 holds two configs.
                    var group = Groups.FirstOrDefault(p => p.Id == configUi.GroupId);
                    if (group == null)
                    {
                        group = new ConfigGroup { Id = configUi.GroupId, Name = configUi.GroupName };
                        Groups.AddNoNotify(group);
                    }

                    group.Add(configUi);
                }

                // Every group raises changes to this view model and the Metrics child.
                foreach (var group in Groups)
                    group.ConfigItemChanged += ManageServersViewModel_ConfigItemChanged;

                // Only the Metrics child that is current now is subscribed;
                // CreateChildViewModelForSelectedTab subscribes any later one.
                if (ManageServersChildViewModel is MetricsViewModel)
                {
                    var metricsViewModel = ManageServersChildViewModel as MetricsViewModel;
                    foreach (var group in Groups)
                        group.ConfigItemChanged += metricsViewModel.MetricsViewModel_ConfigItemChanged;
                }

                // Items were added with AddNoNotify, so one reset notification here updates bound
                // views in a single pass, and the property notification tells bindings that Groups
                // is a new instance.
                Groups.ForceNotifyCollectionChange();
                RaisePropertyChanged(() => Groups);

                if (lastSelectedObject == null)
                {
                    SelectedConfigTreeItem = Groups[0];    
                }
                else
                {
                    // The old selection is found again by Id, searching every group. If it is gone,
                    // its parent's Id is used instead. If that also fails, or it was a group, the
                    // null result makes the setter fall back to Groups[0].
                    var item = Groups.SelectMany(g => g.Flatten(g)).FirstOrDefault(p => p.Id == lastSelectedObject.Id);

                    if (item == null)
                    {
                        SelectedConfigTreeItem = Groups.SelectMany(g => g.Flatten(g)).FirstOrDefault(
                            p => lastSelectedObject.Parent != null && p.Id == lastSelectedObject.Parent.Id);                        
                    }
                    else
                    {
                        SelectedConfigTreeItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                // Because the method is async void, nothing else can observe an exception, so it
                // is only logged here.
                Logger.Error("Error refreshing configuration list in ManageServersViewModel: {0}", ex.Message);
            }
        }

        public void DiscardChanges()
        {
            // RefreshConfiguration returns at its first await, so the main view model is told
            // there are no changes before the server data has reloaded and replaced the edited
            // entries.
            RefreshConfiguration();

            ViewModelLocator.Main.NotifyIfChangesAreMade(false);
        }

        public void ManageServersViewModel_ConfigItemChanged(string propertyName, MonitorConfigUI config,
            ConfigItem parent)
        {
            // The parent tree item applies the change before the counts below read the Modified
            // and HasErrors flags.
            parent.ModifyChilds(propertyName, config);

            // When nothing is modified, no call is made and the main view model keeps its previous
            // flag.
            var changedCount = Configurations.Count(p => p.Modified);
            if (changedCount > 0)
            {
                // Errors are counted over all configurations, not only the modified ones. For
                // example, with 3 modified and any 1 with errors, false is passed and saving stays
                // disabled.
                var errCount = Configurations.Count(p => p.HasErrors);
                if (errCount > 0)
                {
                    ViewModelLocator.Main.NotifyIfChangesAreMade(false);
                }
                else
                {
                    ViewModelLocator.Main.NotifyIfChangesAreMade(true);
                }
            }
        }

        public ThreadSafeObservableCollection<ManageServersControlTab> ManageServersControlTabs
        {
            get { return m_manageServersControlTabs; }
            set
            {
                m_manageServersControlTabs = value;
                RaisePropertyChanged(() => ManageServersControlTabs);
            }
        }

        public void FillManageServersControlTabs()
        {
            // All four tabs start visible. Their order matters because SetTabVisibility falls back
            // to ElementAt(0), which must be the Metrics tab that is never collapsed.
            ManageServersControlTabs = new ThreadSafeObservableCollection<ManageServersControlTab>();

            ManageServersControlTabs.Add(new ManageServersControlTab("Metrics",
                ManageServersControlTabType.Metrics, Visibility.Visible));
            ManageServersControlTabs.Add(new ManageServersControlTab("Maintenance periods",
                ManageServersControlTabType.MaintenancePeriod, Visibility.Visible));
            ManageServersControlTabs.Add(new ManageServersControlTab("Manage databases",
                ManageServersControlTabType.ManageDatabases, Visibility.Visible));
            ManageServersControlTabs.Add(new ManageServersControlTab("Manage devices",
                ManageServersControlTabType.ManageDevices, Visibility.Visible));

            // At this point no tree item is selected and Configurations is null, so the first
            // Metrics child is built with both null. It gets the data later through the
            // Configurations and SelectedConfigTreeItem setters.
            SelectedManageServersControlTab = ManageServersControlTabs.ElementAt(0);

            RaisePropertyChanged(() => ManageServersControlTabs);
        }

        public ManageServersControlTab SelectedManageServersControlTab
        {
            get { return m_selectedManageServersControlTab; }
            set
            {
                m_selectedManageServersControlTab = value;

                // A null tab is stored but leaves the current child and bindings untouched.
                if(m_selectedManageServersControlTab == null)
                    return;

                // Every non-null assignment builds a new child, even when the same tab is assigned
                // again, and the setter cleans up the previous one.
                ManageServersChildViewModel = CreateChildViewModelForSelectedTab();

                RaisePropertyChanged(() => SelectedManageServersControlTab);
            }
        }

        private MonitorViewModelBase CreateChildViewModelForSelectedTab()
        {
            if (m_selectedManageServersControlTab != null)
            {
                switch (m_selectedManageServersControlTab.TabType)
                {
                    case ManageServersControlTabType.Metrics:
                        // The child is built for the current tree item and shares the same
                        // Configurations instance held here.
                        var metricsViewModel = new MetricsViewModel(m_selectedConfigTreeItem, Configurations);
                        // RefreshConfiguration subscribes only the Metrics child current at that
                        // time; one made later by a tab change subscribes here.
                        foreach (var group in Groups)
                        {
                            group.ConfigItemChanged += metricsViewModel.MetricsViewModel_ConfigItemChanged;
                        }
                        return metricsViewModel;
                    case ManageServersControlTabType.MaintenancePeriod:
                        return new MaintenancePeriodViewModel(m_selectedConfigTreeItem);
                    case ManageServersControlTabType.ManageDatabases:
                        return new ManageDatabasesViewModel(m_selectedConfigTreeItem);
                    case ManageServersControlTabType.ManageDevices:
                        return new ManageDevicesViewModel(m_selectedConfigTreeItem);
                    default:
                        return null;
                }
            }

            return null;
        }

        public MonitorViewModelBase ManageServersChildViewModel
        {
            get { return m_manageServersChildViewModel; }
            set
            {
                MonitorViewModelBase lastViewModel = null;

                // Cleanup runs on the outgoing child before it is dropped, so every path that
                // replaces the child releases it. These paths are a tab switch, a selection change
                // and a tab fallback.
                if (m_manageServersChildViewModel != null)
                {
                    lastViewModel = m_manageServersChildViewModel;
                    lastViewModel.Cleanup();
                }

                m_manageServersChildViewModel = value;

                RaisePropertyChanged(() => ManageServersChildViewModel);
            }
        }


        private void InitializeSignalrHubs()
        {
            try
            {
                // The connection comes from the base class.
                m_hubConnection = GetNewHubConnection();

                // A missing connection is turned into an exception so that it takes the same
                // logging path as any other setup failure.
                if (m_hubConnection == null)
                {
                    throw new Exception(Properties.GuiStrings.HubconnectionObjectIsMissing);
                }

                // Setup the hub proxies
                m_configProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");
                // The proxies are created before Start, because the SignalR client only includes
                // hubs whose proxies exist when the connection starts.
                m_serverProxy = m_hubConnection.CreateHubProxy("ServerHub");
                m_measureProxy = m_hubConnection.CreateHubProxy("MeasurementHub");

                // This is a process-wide setting that raises the limit on concurrent HTTP
                // connections per endpoint for every ServicePoint created afterwards, not just
                // this hub.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;

                // Wait blocks the constructor's thread until the connection is up or fails. A
                // failure surfaces as an AggregateException and is handled by the catch below.
                m_hubConnection.Start().Wait();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the view model is still constructed, and later
                // hub calls fail and are logged by RefreshConfiguration.
                IsBusy = false;

                Logger.Error("Problem when trying to initialize communication hubs inside the " +
                    "ManageServersViewModel.", ex.Message);
            }
        }

        public override void Cleanup()
        {
            // The connection may exist even if Start failed, so it is stopped whenever it was
            // created.
            if (m_hubConnection != null)
            {
                m_hubConnection.Stop();
            }

            base.Cleanup();
        }
    }
}
