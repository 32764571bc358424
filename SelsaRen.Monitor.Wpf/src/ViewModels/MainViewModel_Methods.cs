/*
 * Drives the monitor's main window: it connects to the service's SignalR hubs, fills the server
 * tree, the alerts and each server's database list from them, and keeps them current from pushed
 * events. Selecting a tree item or a tab builds the matching child view model asynchronously, and
 * the id in m_viewModelId lets only the latest request install its result. The hub proxies made in
 * InitializeSignalrHubs are shared by the reload, status, alert, database and purge methods.
 * Removal, enabling, the service check and log download each open and stop a connection of their
 * own. Supported measurements are cached in a static dictionary that the static lookups read.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using SelsaRen.Activation;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Crd.Types.Entities;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.Views.Data;
using Microsoft.AspNet.SignalR.Client;
using System.Web;
using SelsaRen.Common.Win32.Mapi2;
using SelsaRen.Monitor.Crd.Api;
using System.Configuration;
using System.Net;
using SelsaRen.Common.Logging;
using Microsoft.Win32;
using SelsaRen.Common.Misc;
using System.IO;
using System.IO.Compression;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Represents methods for main view model
    /// </summary>
    public partial class MainViewModel
    {
        #region Constructors

        /// <summary>
        /// Order matters: CmdRefreshData runs ReloadMonitoredServers, which calls
        /// InitializeSignalrHubs before its first await, so m_databaseHubProxy already exists when
        /// LoadOptionsFile may start a purge on it.
        /// </summary>
        public MainViewModel()
        {
            IsInDemoMode = false;

            InitializeMessenger();       

            if (IsInDemoMode)
            {
                MonitoredServers = new ThreadSafeObservableCollection<HierarchyItem>();
                for (int i = 1; i < 3; i++)
                {
                    var item = new ServerHierarchyItem(
                        new MonitorServer { MachineName = string.Format("Machine_{0}", i), ServerName = string.Format("Server_{0}", i) });

                    MonitoredServers.Add(item);
                }

                return;
            }

            // NotifyIfServiceIsConnected returns at its first await, so the refresh below starts
            // without waiting for the ping result.
            NotifyIfServiceIsConnected();
            CmdRefreshData.Execute(null);
            // The options are loaded first, as the tabs restore the saved custom tabs from them.
            // Tabs must exist before a hierarchy selection. EnableDisableSystemTab and HideAllTabs
            // index MainControlTabs.
            LoadOptionsFile();
            FillMainControlTabs();
        }

        /// <summary>
        /// Initializes messenger
        /// </summary>
        private void InitializeMessenger()
        {
            // The handler is registered with this instance as recipient. A NotificationMessage
            // whose text equals MSG_SERVICE_CHANGED checks the service again, builds a fresh hub
            // connection with new proxies and reloads servers and alerts through it.
            Messenger.Default.Register<NotificationMessage>(this, (msg) =>
            {
                if (msg.Notification.Equals(MSG_SERVICE_CHANGED))
                {
                    NotifyIfServiceIsConnected();
                    // Called here because ReloadMonitoredServers reconnects only when the
                    // connection is missing or Disconnected, and a still-open connection is
                    // neither.
                    InitializeSignalrHubs();
                    CmdRefreshData.Execute(null);
                }
            });
        }

        /// <summary>
        /// Loads a file with options and checks for date of last purging
        /// </summary>
        public void LoadOptionsFile()
        {
            ApplicationOptions.Instance.Load();
            DateTime dateOfLastPurging =
                ApplicationOptions.Instance.LayoutOptions.DateOfLastPurging;
            // The stored date is compared with a fixed sentinel value; while it still holds that
            // value, no automatic purge runs.
            if (dateOfLastPurging != new DateTime(1, 1, 1, 1, 0, 0))
            {
                // A purge runs at most about once a day: a last purge 30 hours ago gives TotalDays
                // 1.25 and starts one, while 20 hours gives 0.83 and none.
                if (DateTime.Now.Subtract(dateOfLastPurging).TotalDays >= 1)
                {
                    // ProcessAutomaticDataPurging is async void, so loading returns before the
                    // purge has finished.
                    ProcessAutomaticDataPurging();
                }
            }
        }

        /// <summary>
        /// Purges old monitoring data and stores the date of purging
        /// </summary>
        public async void ProcessAutomaticDataPurging()
        {
            try
            {
                // Asks the database hub to purge, passing AmountOfDaysToPurgeAutomatic from the
                // options. If m_databaseHubProxy does not exist yet, the resulting exception is
                // only logged.
                var result =
                m_databaseHubProxy.Invoke<HubActionResult>(
                    "PurgeDataFromDatabase",
                    ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurgeAutomatic);
                HubActionResult hubResult = await result;
                // The date is saved only on Success, so a failed or refused purge is tried again
                // at the next start.
                if (hubResult.ResultCode == HubActionResultCode.Success)
                {
                    ApplicationOptions.Instance.LayoutOptions.DateOfLastPurging = DateTime.Now;
                    ApplicationOptions.Instance.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level with only the exception message, and the
                // stored date stays unchanged.
                Logger.Info("Error while trying to purge data on startup.", ex.Message);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating if demo test data should be used
        /// </summary>
        public static bool IsInDemoMode { get; private set; }

        /// <summary>
        /// Gets command for reloading the list of monitored servers
        /// </summary>
        public RelayCommand CmdRefreshData
        {
            get
            {
                // Commands are built on first read and that instance is reused, so the constructor
                // and the bindings share it.
                if (m_cmdRefreshData == null)
                {
                    m_cmdRefreshData = new RelayCommand(() => { ReloadMonitoredServers(); });
                }
                return m_cmdRefreshData;
            }
        }

        /// <summary>
        /// Gets command for removing server
        /// </summary>
        public RelayCommand CmdRemoveServer
        {
            get
            {
                if (m_cmdRemoveServer == null)
                {
                    // The confirmation text names the server's full name. Only a Yes answer calls
                    // RemoveServer, which reads SelectedHierarchyItem as it stands when it runs.
                    m_cmdRemoveServer = new RelayCommand(() =>
                    {
                        // Only a server can be removed: "All servers" and other items hold no MonitorServer.
                        if (SelectedHierarchyItem == null || !(SelectedHierarchyItem.Model is MonitorServer))
                        {
                            CustomMessageBox.Show(GuiStrings.NoServerIsSelected,
                                PredefinedDialogLayout.Information, App.MainWindow);
                            return;
                        }

                        var result = CustomMessageBox.Show(String.Format(GuiStrings.AreYouSureYouWantToRemoveServerFromMonitoring,
                            ((SelectedHierarchyItem.Model as MonitorServer).ServerFullName)),
                            PredefinedDialogLayout.Question, App.MainWindow);

                        if (result == MessageBoxResult.Yes)
                        {
                            RemoveServer();
                        }
                    });
                }
                return m_cmdRemoveServer;
            }
        }

        /// <summary>
        /// Gets command for disabling/enabling server
        /// </summary>
        public RelayCommand CmdEnableDisableServer
        {
            get
            {
                if (m_cmdEnableDisableServer == null)
                {
                    m_cmdEnableDisableServer = new RelayCommand(() => { EnableDisableServer(); });
                }
                return m_cmdEnableDisableServer;
            }
        }

        /// <summary>
        ///  Removes a server
        /// </summary>
        public async void RemoveServer()
        {
            IsBusy = true;
            HubConnection hubConnection = null;
            try
            {
                // A separate short-lived connection is used here instead of the shared
                // m_hubConnection; it is stopped once the call is done.
                hubConnection = GetNewHubConnection();
                var serverHubProxy = hubConnection.CreateHubProxy("ServerHub");
                // Sets the process-wide limit on concurrent HTTP connections per endpoint before
                // the connection starts; the same value is set before every Start in this class.
                ServicePointManager.DefaultConnectionLimit = 30;
                // Start must finish before Invoke, because the proxy can only call the service
                // over a started connection.
                await hubConnection.Start();

                // Only the server's Id is sent. MonitoredServers is not touched here: entries
                // leave the tree only in RemoveMonitoredServer, on a removedServer push.
                var hubResult = serverHubProxy.Invoke<HubActionResult>(
                    "DeleteServer", (SelectedHierarchyItem.Model as MonitorServer).Id);
                HubActionResult result = await hubResult;

                // On success only the server-selected flag is cleared. The selection and child
                // view model are dropped here only when the list is already empty.
                if (result.ResultCode == HubActionResultCode.Success)
                {
                    IsServerItemSelected = false;
                    if (MonitoredServers.Count == 0)
                    {
                        SelectedHierarchyItem = null;
                        ChildViewModel = null;
                    }
                }
                else
                {
                    // A non-success result shows its Result as the error text.
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error,
                        App.MainWindow);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
            finally
            {
                if (hubConnection != null)
                {
                    // The short-lived connection is stopped in every outcome, a failed Start
                    // included.
                    hubConnection.Stop();
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Enables or disables server
        /// </summary>
        public async void EnableDisableServer()
        {
            IsBusy = true;
            var server = SelectedHierarchyItem?.Model as MonitorServer;
            HubConnection hubConnection = null;

            try
            {
                if (SelectedHierarchyItem == null)
                {
                    CustomMessageBox.Show(GuiStrings.NoServerIsSelected,
                        PredefinedDialogLayout.Information, App.MainWindow);

                    // The early return skips the IsBusy reset at the end of the method, so this
                    // path clears the flag itself.
                    IsBusy = false;
                    return;
                }

                // m_isServerEnabled already holds the new check box state when the command runs,
                // and it is written into the shared server object before the call. On failure the
                // property and server.Enabled are both flipped back.
                server.Enabled = m_isServerEnabled;
                hubConnection = GetNewHubConnection();
                var serverHubProxy = hubConnection.CreateHubProxy("ServerHub");
                ServicePointManager.DefaultConnectionLimit = 30;
                await hubConnection.Start();

                // ModifyServer receives the whole server object carrying the new Enabled value,
                // not just a flag.
                var result = serverHubProxy.Invoke<HubActionResult>("ModifyServer", server);
                HubActionResult hubResult = await result;

                if (hubResult.ResultCode != HubActionResultCode.Success)
                {
                    CustomMessageBox.Show(hubResult.Result.ToString(), PredefinedDialogLayout.Error,
                        App.MainWindow);
                    // For example, with the box just checked m_isServerEnabled is true, so
                    // IsServerEnabled becomes false and server.Enabled follows it. The setter
                    // keeps the flip because an item was checked to be selected above.
                    IsServerEnabled = !m_isServerEnabled;
                    server.Enabled = m_isServerEnabled;
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
                // Exceptions get the same reversal. Here server can be null when the selection
                // holds no MonitorServer, hence the check.
                IsServerEnabled = !m_isServerEnabled;
                if (server != null)
                {
                    server.Enabled = m_isServerEnabled;
                }
            }
            finally
            {
                if (hubConnection != null)
                {
                    hubConnection.Stop();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Reloads a list of monitored servers
        /// </summary>
        public async void ReloadMonitoredServers()
        {
            // Hubs are rebuilt only when no connection exists or it has fallen to Disconnected; a
            // connecting or reconnecting connection is kept.
            if ((m_hubConnection == null) || (m_hubConnection.State == ConnectionState.Disconnected))
            {
                InitializeSignalrHubs();
            }

            if (MonitoredServers != null)
            {
                // The existing collection is emptied rather than replaced, because the
                // MonitoredServers setter raises no change and bound views and the All servers
                // root hold the current instance.
                MonitoredServers.Clear();
            }
            else
            {
                MonitoredServers = new ThreadSafeObservableCollection<HierarchyItem>();
            }

            try
            {
                // Alerts are fetched before the servers, so they are in place when the server
                // items are built and their status updated.
                IEnumerable<MonitorAlertView> alerts =
                    await m_alertHubProxy.Invoke<IEnumerable<MonitorAlertView>>("GetAllAlerts");
                // A new collection is assigned rather than cleared, and the Alerts setter raises
                // the change that rebinds views.
                Alerts = new ThreadSafeObservableCollection<MonitorAlertView>();
                foreach (MonitorAlertView alert in alerts)
                {
                    Alerts.Add(alert);
                }
                var result =
                   m_serverHubProxy.Invoke<IEnumerable<MonitorServer>>("GetAllServers");

                IEnumerable<MonitorServer> response = await result;

                foreach (var server in response)
                {
                    // AddMonitoredServer is async void: each call adds the tree item at once and
                    // loads that server's databases in the background, so this loop does not wait
                    // for the database lists.
                    AddMonitoredServer(server);
                }

                // Called with no measured values, so UpdateServerStatus asks the service about
                // each server.
                UpdateServerImageAndStatus();

            }
            catch (Exception ex)
            {
                // A failure leaves MonitoredServers empty or holding only the servers added before
                // it; only the message is logged.
                Logger.Error("Error while trying to reload monitored servers", ex.Message);
            }
        }

        /// <summary>
        /// Gets or sets dictionary holding the list of all monitored databases
        /// for each monitored server
        /// </summary>
        public Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>> ServerDatabasesDictionary
        {
            get
            {
                return m_serverDatabasesDictionary;
            }
            set
            {
                m_serverDatabasesDictionary = value;
                RaisePropertyChanged(() => ServerDatabasesDictionary);
            }
        }

        /// <summary>
        /// Adds a server to the collection
        /// </summary>
        /// <param name="server">Server to adds</param>
        async void AddMonitoredServer(MonitorServer server)
        {
            // Each call replaces AllServerHierarchyItem with a new collection holding one
            // AllServersHierarchyItem built over MonitoredServers. The change is raised only after
            // that item is added, so the view never sees the root collection empty.
            var serverHierarchyItem = new ServerHierarchyItem(server);
            AllServerHierarchyItem = new ThreadSafeObservableCollection<HierarchyItem>();
            MonitoredServers.Add(serverHierarchyItem);
            var item = new AllServersHierarchyItem(MonitoredServers);
            AllServerHierarchyItem.Add(item);
            RaisePropertyChanged(() => AllServerHierarchyItem);

            // Awaited after the tree item exists, so the server appears in the tree before its
            // database list is filled.
            await UpdateServerDatabasesDictionary(server);
        }

        /// <summary>
        /// Updates the server databases dictionary
        /// </summary>
        /// <param name="server">Server whose databases to update</param>
        /// <returns>Updated server databases dictionary</returns>
        public async Task<Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>>>
            UpdateServerDatabasesDictionary(MonitorServer server)
        {
            // The dictionary is created lazily on the first server.
            if (ServerDatabasesDictionary == null)
            {
                ServerDatabasesDictionary = new Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>>();
            }
            // A pushed copy of a server is matched to its key by Id, as the tree does.
            server = ServerDatabasesDictionary.Keys.FirstOrDefault(s => s.Id == server.Id) ?? server;

            // Both calls go through the shared connection's proxies. The second returns the ids of
            // databases that have measurement configs for this server.
            var result = m_databaseHubProxy.Invoke<IEnumerable<MonitorDatabase>>(
                "GetAllDatabasesForServer", server);

            var serverDatabases = await result;

            var result2 = m_measurementConfigHubProxy.
                Invoke<IEnumerable<Guid>>("GetAllDatabasesFromMeasurementConfigsForServer",
                server.Id);

            var databasesConfigIds = await result2;

            // Only configured databases are kept: with five databases of which two have configs,
            // the entry holds those two.
            var databasesForServer = serverDatabases.
                            Where(d => databasesConfigIds.Contains(d.Id));

            // With no configured database the entry is still written, with a null collection.
            // ContainsKey then succeeds, so views built for the server receive null instead of a
            // list.
            if (databasesForServer.Count() != 0)
            {
                var newCollection = new ThreadSafeObservableCollection<MonitorDatabase>();

                foreach (MonitorDatabase d in databasesForServer)
                {
                    newCollection.Add(d);
                }

                // An existing key gets its collection replaced, which keeps the key object that
                // the tree and GetChildViewModel look up.
                if (ServerDatabasesDictionary.ContainsKey(server))
                {
                    ServerDatabasesDictionary[server] = newCollection;
                }
                else
                {
                    ServerDatabasesDictionary.Add(server, newCollection);
                }
            }
            else
            {
                if (ServerDatabasesDictionary.ContainsKey(server))
                {
                    ServerDatabasesDictionary[server] = null;
                }
                else
                {
                    ServerDatabasesDictionary.Add(server, null);
                }
            }
            // Returns the whole shared dictionary, not only this server's entry.
            return ServerDatabasesDictionary;
        }

        /// <summary>
        /// Updates server status and image 
        /// </summary>
        private async void UpdateServerImageAndStatus(List<MonitorMeasuredValue> measuredValues = null)
        {
            // An error stops the loop and is logged once, so the servers after a failing one keep
            // their old image.
            try
            {
                //For each server updates status and image
                foreach (var serverHi in MonitoredServers)
                {
                    // Only ServerHierarchyItem entries that hold a MonitorServer are updated; the
                    // root item is skipped.
                    var serverHierarchyItem = serverHi as ServerHierarchyItem;
                    if ((serverHierarchyItem != null) &&
                        (serverHierarchyItem.Model is MonitorServer))
                    {
                        string status = await UpdateServerStatus(measuredValues,
                            serverHierarchyItem.Model as MonitorServer);

                        // A null status means no availability value was found, or none for this
                        // server in a pushed batch; such a server keeps its current image.
                        if (status != null)
                        {
                            // For each server with a status, the maintenance state is asked on the
                            // shared server hub and passed to GenerateServerImageAndStatus
                            // together with the status name.
                            bool maintenancePeriodActive = await
                                m_serverHubProxy.Invoke<bool>("IsServerMaintenancePeriodActive",
                                (serverHierarchyItem.Model as MonitorServer).Id);

                            serverHierarchyItem.GenerateServerImageAndStatus(
                                maintenancePeriodActive, 
                                status.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while updating the server status and image: {0}",ex.Message); 
            }
        }

        /// <summary>
        /// Updates server status
        /// </summary>
        /// <param name="measuredValues">Newly measured values, or null to query the service</param>
        /// <param name="server">Server to check status for</param>
        /// <returns></returns>
        public async Task<string> UpdateServerStatus(List<MonitorMeasuredValue> measuredValues,
            MonitorServer server)
        {
            // Lists every ServerAvailability value so a numeric reading can be matched to its
            // member. If none matches, SingleOrDefault yields the enum's zero value, and that
            // value's name or number is returned.
            var serverStatus = Enum.GetValues(typeof(ServerAvailability)).Cast<ServerAvailability>();

            if (measuredValues == null)
            {
                // Without pushed values the service is asked. A disabled server, or one in a
                // maintenance period, is reported from GetServerDetails instead of from its latest
                // measured value.
                var maintenancePeriodActive =
                    await m_serverHubProxy.Invoke<bool>("IsServerMaintenancePeriodActive", 
                    server.Id);

                if (!server.Enabled || maintenancePeriodActive)
                {
                    try
                    {
                        var value = await m_serverHubProxy.Invoke<String>("GetServerDetails", 
                            server.Id, MeasurementGuid.SqlServerAvailability);

                        // The details arrive as a string converted with Convert.ToInt32; a value
                        // that does not convert, or a failed call, reports Offline.
                        return
                            serverStatus.
                                SingleOrDefault(i => (int)i == (Convert.ToInt32
                                    (value))).ToString();
                    }
                    catch (Exception)
                    {
                        return ServerAvailability.Offline.ToString();
                    }
                }

                // Asks for the latest availability value with Guid.Empty in place of a database
                // id; no value gives a null status.
                var measuredValue = await
                    m_measuredValueHubProxy.Invoke<MeasuredValue>(
                    "GetMeasuredValueForServerDatabaseAndMeasurement",
                    server.Id, Guid.Empty, MeasurementGuid.SqlServerAvailability);

                return measuredValue == null
                    ? null
                    : serverStatus.
                    SingleOrDefault(i => (int)i == (int)measuredValue.Value).ToString();
            }
            else
            {
                // With pushed values only this server's availability entries count, and the last
                // one in list order wins: entries with values 1 then 0 give the member for 0.
                var value = measuredValues.
                       Where(v => v.MeasurementId == MeasurementGuid.SqlServerAvailability &&
                       v.ServerId == server.Id).
                       Select(v => v.Value);

                if ((value != null) && (value.Count() != 0))
                {
                    var lastValue = value.Last();
                    return serverStatus.
                        SingleOrDefault(i => (int)i == (int)lastValue.Value).ToString();
                }

                // A batch without this server's availability returns null, so the caller leaves
                // that server alone.
                return null;
            }
        }

        /// <summary>
        /// Updates the alerts for each monitored server
        /// </summary>
        public async void UpdateMonitorAlerts()
        {
            try
            {
                // The pushed alert payload is not read: the full alert set is fetched again, then
                // every server item's alert image is refreshed.
                IEnumerable<MonitorAlertView> alerts =
                    await m_alertHubProxy.Invoke<IEnumerable<MonitorAlertView>>("GetAllAlerts");
                // A new collection is assigned each time, and its setter's change notification
                // rebinds views.
                Alerts = new ThreadSafeObservableCollection<MonitorAlertView>();
                foreach (MonitorAlertView alert in alerts)
                {
                    Alerts.Add(alert);
                }

                foreach (var server in MonitoredServers)
                {
                    var serverHierarchyItem = server as ServerHierarchyItem;
                    if (serverHierarchyItem != null)
                    {
                        serverHierarchyItem.UpdateAlertImage();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; Alerts keeps whatever was last assigned.
                Logger.Error("Error while trying to update the alerts: {0}", e.Message);
            }
        }

        /// <summary>
        /// The pushed copy is matched to the tree item by Id, as it need not be the same object the
        /// tree holds.
        /// </summary>
        void RemoveMonitoredServer(MonitorServer server)
        {
            var selectedItem = MonitoredServers.SingleOrDefault(
                o => o.Model is MonitorServer && (o.Model as MonitorServer).Id == server.Id);

            if (selectedItem != null)
            {
                // The tree item and its dictionary entry are removed together, so no key outlives
                // its tree item.
                MonitoredServers.Remove(selectedItem);
                // The dictionary is keyed by the tree's server object, not the pushed copy.
                ServerDatabasesDictionary.Remove(selectedItem.Model as MonitorServer);

                if (MonitoredServers.Count == 0)
                {
                    // With no server left, the All servers root is removed as well.
                    AllServerHierarchyItem.Clear();
                }
                // Selection and child view model are cleared whenever a match was removed, even if
                // another server was selected. The null selection only clears the field, and the
                // ChildViewModel setter cleans up the old view model.
                SelectedHierarchyItem = null;
                ChildViewModel = null;
            }
        }

        void UpdateMonitoredServer(MonitorServer server)
        {
            // SingleOrDefault throws if two tree items share the pushed server's Id.
            var selectedItem = MonitoredServers.SingleOrDefault
                (o => o.Model is MonitorServer && (o.Model as MonitorServer).Id == server.Id);

            if (selectedItem != null)
            {
                // The old key's database collection is carried over to the pushed object, which
                // from now on is this server's key.
                var dbs = ServerDatabasesDictionary[selectedItem.Model as MonitorServer];

                ServerDatabasesDictionary.Remove(selectedItem.Model as MonitorServer);
                ServerDatabasesDictionary.Add(server, dbs);

                // The old item is replaced by a new one appended at the end of MonitoredServers,
                // so an updated server moves to the bottom of the tree. The root item is rebuilt
                // over the list as in AddMonitoredServer.
                MonitoredServers.Remove(selectedItem);

                var serverHierarchyItem = new ServerHierarchyItem(server);
                AllServerHierarchyItem = new ThreadSafeObservableCollection<HierarchyItem>();
                MonitoredServers.Add(serverHierarchyItem);
                var allServersHierarchyItem = new AllServersHierarchyItem(MonitoredServers);
                AllServerHierarchyItem.Add(allServersHierarchyItem);
                RaisePropertyChanged(() => AllServerHierarchyItem);


                // When a chart or overview view is open and nothing is selected, the new item is
                // selected, which builds its view again.
                if (m_childViewModel is UniversalChartViewModel || 
                    m_childViewModel is ServerOverviewViewModel)
                {
                    if (m_selectedHierarchyItem == null)
                    {
                        SelectedHierarchyItem = serverHierarchyItem;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets collection of monitored servers
        /// </summary>
        public ThreadSafeObservableCollection<HierarchyItem> MonitoredServers
        {
            get
            {
                return m_monitoredServers;
            }
            set
            {
                // No change is raised, so assigning a new collection is not seen by existing
                // bindings; ReloadMonitoredServers therefore clears and refills the current one.
                m_monitoredServers = value;
            }
        }

        /// <summary>
        /// Gets or sets collection containing the all servers hierarchy item
        /// </summary>
        public ThreadSafeObservableCollection<HierarchyItem> AllServerHierarchyItem
        {
            get
            {
                return m_allServersHierarchyItem;
            }
            set
            {
                // No change is raised here either; callers raise AllServerHierarchyItem themselves
                // after adding the root item.
                m_allServersHierarchyItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the main control tabs
        /// </summary>
        public ThreadSafeObservableCollection<MainControlTab> MainControlTabs
        {
            get
            {
                return m_mainControlTabs;
            }
            set
            {
                m_mainControlTabs = value;
                RaisePropertyChanged(() => MainControlTabs);
            }
        }

        /// <summary>
        /// Gets or sets the currently selected main control tab
        /// </summary>
        public MainControlTab SelectedMainControlTab
        {
            get
            {
                return m_selectedMainControlTab;
            }
            set
            {
                // The field is stored even for null, but a null tab builds nothing and raises no
                // change.
                m_selectedMainControlTab = value;

                if (m_selectedMainControlTab != null)
                {
                    Guid processGuid;
                    // The lock keeps the new id, the busy flag and the child reset together
                    // against other selections' completion callbacks, which take the same lock.
                    lock (m_locker)
                    {
                        m_viewModelId = Guid.NewGuid();
                        processGuid = m_viewModelId;
                        IsBusy = true;
                        // Clearing the child first runs Cleanup on the old view model and hides
                        // the tabs until the new one arrives.
                        ChildViewModel = null;
                    }

                    ExtendedAsyncWorkerHelper.CallAsyncUI(
                        (arg) =>
                        {
                            // SelectedHierarchyItem is read when the build runs, not when the tab
                            // was set, so a selection made in between is the one used.
                            return GetChildViewModel(SelectedHierarchyItem);
                        },
                        (arg) =>
                        {
                            lock (m_locker)
                            {
                                // A newer request has replaced m_viewModelId. For example,
                                // choosing server A and then B quickly: A's result arrives with a
                                // stale id, is cleaned up and dropped, and only B's is shown.
                                if (processGuid != m_viewModelId)
                                {
                                    IsBusy = false;
                                    if (arg != null)
                                    {
                                        arg.Cleanup();
                                    }
                                    return;
                                }
                                ChildViewModel = arg;
                            }
                            IsBusy = false;
                        });

                    RaisePropertyChanged(() => SelectedMainControlTab);
                }
            }
        }

        /// <summary>
        /// Gets value if server item is selected from tree
        /// </summary>
        public bool IsServerItemSelected
        {
            get
            {
                // The getter has a side effect: it copies the selected server's Enabled into
                // IsServerEnabled, so the check box follows the selection each time this is read.
                if (SelectedHierarchyItem != null && SelectedHierarchyItem.Model is MonitorServer)
                {
                    IsServerEnabled = (SelectedHierarchyItem.Model as MonitorServer).Enabled;
                }
                // True only for an item that is in MonitoredServers and is exactly a
                // ServerHierarchyItem; the All servers root and derived types give false.
                return
                    (SelectedHierarchyItem != null) &&
                    (MonitoredServers.Contains(SelectedHierarchyItem)) &&
                    (SelectedHierarchyItem.GetType() == typeof(ServerHierarchyItem));
            }
            set
            {
                // The getter does not return the stored value; setting it raises the change, so
                // bindings read the computed value again.
                m_isServerItemSelected = value;
                RaisePropertyChanged(() => IsServerItemSelected);
            }
        }

        /// <summary>
        /// Selects the hierarchy item and opens its view; with reload, the view is opened again even
        /// when the item is already selected.
        /// </summary>
        public void SelectHierarchyItem(HierarchyItem item, bool reload)
        {
            // Setting null first makes the next assignment differ from the current item, which
            // forces the view to be rebuilt even for the same item.
            if (reload)
            {
                SelectedHierarchyItem = null;
            }
            SelectedHierarchyItem = item;
        }

        /// <summary>
        /// Gets value if item on hierarchy tree is selected
        /// </summary>
        public HierarchyItem SelectedHierarchyItem
        {
            get
            {
                return m_selectedHierarchyItem;
            }
            set
            {
                HierarchyItem item = value;

                // Null only clears the field and notifies; the current child view model stays.
                if (item == null)
                {
                    m_selectedHierarchyItem = item;
                    RaisePropertyChanged(() => SelectedHierarchyItem);

                    return;
                }

                // Choosing the item that is already selected does nothing.
                if (item != m_selectedHierarchyItem)
                {
                    Guid processGuid;
                    lock (m_locker)
                    {
                        m_viewModelId = Guid.NewGuid();
                        processGuid = m_viewModelId;
                        IsBusy = true;
                        m_selectedHierarchyItem = item;
                        // Deselects the manage servers and review alerts buttons without loading
                        // their views, because the fields are set directly.
                        UnselectAllButtons();
                        ChildViewModel = null;
                    }

                    ExtendedAsyncWorkerHelper.CallAsyncUI(
                    (arg) =>
                    {
                        // Builds for the captured item, unlike the tab setter, which reads the
                        // current selection.
                        return GetChildViewModel(item);
                    },
                    (arg) =>
                    {
                        lock (m_locker)
                        {
                            // Same stale-result check as in SelectedMainControlTab.
                            if (processGuid != m_viewModelId)
                            {
                                IsBusy = false;

                                if (arg != null)
                                {
                                    arg.Cleanup();
                                }

                                return;
                            }

                            ChildViewModel = arg;
                        }
                        // SelectedHierarchyItem's change is raised only after the new child is
                        // installed. EnableDisableSystemTab runs afterwards so it sees both the
                        // new child's tabs and the new selection.
                        RaisePropertyChanged(() => SelectedHierarchyItem);
                        RaisePropertyChanged(() => IsServerItemSelected);
                        EnableDisableSystemTab();
                        IsBusy = false;
                    });
                }
            }
        }

        public void EnableDisableSystemTab()
        {
            // With no selection, tab visibility is left as it is.
            if (SelectedHierarchyItem != null)
            {
                // Index 1 is the System performance tab in FillMainControlTabs' order. It stays
                // visible only when the header contains this machine's name or `.\`: a header
                // `.\INST1` keeps it, while a header naming another host collapses it.
                if (!SelectedHierarchyItem.Header.Contains(Environment.MachineName) &&
                    !SelectedHierarchyItem.Header.Contains(".\\"))
                {
                    // If that tab was selected, Overview is selected first, which rebuilds the
                    // child view model through SelectedMainControlTab.
                    if (SelectedMainControlTab == MainControlTabs.ElementAt(1))
                    {
                        SelectedMainControlTab = MainControlTabs.ElementAt(0);
                    }

                    MainControlTabs.ElementAt(1).TabVisibility = Visibility.Collapsed;
                    return;
                }

                MainControlTabs.ElementAt(1).TabVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets notification type
        /// </summary>
        public NotificationType NotificationType
        {
            get { return m_notificationType; }
            set
            {
                m_notificationType = value;
                RaisePropertyChanged(() => NotificationType);
            }
        }

        /// <summary>
        /// Gets or sets notification text
        /// </summary>
        public string NotificationText
        {
            get { return m_notificationText; }
            set
            {
                m_notificationText = value;
                RaisePropertyChanged(() => NotificationText);
            }
        }

        /// <summary>
        /// The WCF connection last started by NotifyIfServiceIsConnected; the log in waits for it
        /// </summary>
        public Task<bool> ServiceConnection { get; private set; }

        /// <summary>
        /// Notifies user if the service is connected
        /// </summary>
        /// <param name="showSuccess">False reports only problems, not that the service was located</param>
        public async void NotifyIfServiceIsConnected(bool showSuccess = true)
        {
            // IsBusy covers only the ping; the WCF task may still be running when finally clears
            // it.
            IsBusy = true;
            // The older screens reach the service over WCF at the general options' host and port.
            // Opening the channel may block, so it runs off the UI thread; it yields false when
            // nothing listens, and their Invoke calls retry the connection.
            var generalOptions = ApplicationOptions.Instance.GeneralOptions;
            // The task is stored in ServiceConnection before anything is awaited, so a log in
            // started meanwhile waits on this attempt.
            ServiceConnection = Task.Run(() => SelsaRen.Monitor.Communication.ClientCommunication.Instance.Initialize(generalOptions.ServiceHostName, generalOptions.ServicePortNumber));
            HubConnection hubConnection = null;
            try
            {
                hubConnection = GetNewHubConnection();
                var serverHubProxy = hubConnection.CreateHubProxy("ServerHub");
                ServicePointManager.DefaultConnectionLimit = 30;
                await hubConnection.Start();

                // PingService goes over a separate short-lived connection, not the shared hubs.
                var result = serverHubProxy.Invoke<HubActionResult>("PingService");
                HubActionResult hubResult = await result;
                // Activation is refreshed only after a ping that did not throw. If the product is
                // not runnable, ActivateError with empty text is shown, whatever the ping
                // returned.
                ActivationManager manager = GetActivationManager();
                if (manager.IsRunnable == false)
                {
                    DisplayNotificationBar(NotificationType.ActivateError, string.Empty);
                }
                else
                {
                    // When activated, a ping that returns anything but Success shows nothing, and
                    // showSuccess false suppresses the Info bar.
                    if (hubResult.ResultCode == HubActionResultCode.Success && showSuccess)
                    {
                        DisplayNotificationBar(NotificationType.Info, GuiStrings.ServiceIsSuccessfullyLocated);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure to connect or ping shows the Error bar, which DisplayNotificationBar
                // then turns to Default.
                DisplayNotificationBar(NotificationType.Error, GuiStrings.ServiceIsNotLocated);
            }
            finally
            {
                if (hubConnection != null)
                {
                    hubConnection.Stop();
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends a message to low-level windows about changes in configuration
        /// </summary>
        /// <param name="modified">Value if changes are made</param>
        public void NotifyIfChangesAreMade(bool modified)
        {
            // Pending changes show the Confirm bar that CmdApplyChanges and CmdDiscardChanges
            // answer; no changes hide a bar of any type.
            if (modified)
            {
                DisplayNotificationBar(NotificationType.Confirm,
                    GuiStrings.ChangesHaveBeenMadeToCommitChangesPress);
                return;
            }

            HideNotificationBar();
        }

        /// <summary>
        /// Displays notification bar
        /// </summary>
        /// <param name="type">Type of notification to display</param>
        /// <param name="text">Notification bar text</param>
        public void DisplayNotificationBar(NotificationType type, string text)
        {
            NotificationType = type;
            NotificationText = text;

            // Info and Error are published and then replaced by Default, so bindings see a change
            // to that type while the stored type ends as Default. Confirm, ConfirmError and
            // ActivateError stay set until hidden.
            if (type == NotificationType.Info ||
                type == NotificationType.Error)
            {
                NotificationType = NotificationType.Default;
            }
        }

        /// <summary>
        /// Hides notification bar
        /// </summary>
        public void HideNotificationBar()
        {
            // Only the type changes; NotificationText keeps its last value.
            NotificationType = NotificationType.None;
        }

        public RelayCommand CmdApplyChanges
        {
            get
            {
                if (m_cmdApplyChanges == null)
                {
                    m_cmdApplyChanges = new RelayCommand(() => { ApplyChanges(); });
                }

                return m_cmdApplyChanges;
            }
        }

        void ApplyChanges()
        {
            // Throws when no child view model is open. A ManageServersViewModel whose child is not
            // a MetricsViewModel (another sub-tab was opened after the metrics were edited) applies
            // nothing; the changes stay pending until applied on the Metrics tab or discarded.
            if (typeof(ManageServersViewModel) == m_childViewModel.GetType())
            {
                var manageServersViewModel = m_childViewModel as ManageServersViewModel;
                (manageServersViewModel.ManageServersChildViewModel as MetricsViewModel)?.ApplyNewConfiguration();
            }

            // Types are compared exactly, so derived view models match neither branch. For the
            // alerts view, applying resolves the alerts selected there.
            if (typeof(AlertViewModel) == m_childViewModel.GetType())
            {
                var manageAlertsViewModel = m_childViewModel as AlertViewModel;
                manageAlertsViewModel.ResolveSelectedAlerts();
            }
        }

        public RelayCommand CmdDiscardChanges
        {
            get
            {
                if (m_cmdDiscardChanges == null)
                {
                    m_cmdDiscardChanges = new RelayCommand(() => { DiscardChanges(); });
                }

                return m_cmdDiscardChanges;
            }
        }

        void DiscardChanges()
        {
            // Throws when no child view model is open. Types are compared exactly, so any other
            // child discards nothing.
            if (typeof(ManageServersViewModel) == m_childViewModel.GetType())
            {
                var manageServersViewModel = m_childViewModel as ManageServersViewModel;
                manageServersViewModel.DiscardChanges();
            }

            if (typeof(AlertViewModel) == m_childViewModel.GetType())
            {
                var manageAlertsViewModel = m_childViewModel as AlertViewModel;
                manageAlertsViewModel.DiscardChanges();
            }
        }

        /// <summary>
        /// Gets or sets widget view-model instance
        /// </summary>
        public MonitorViewModelBase ChildViewModel
        {
            get
            {
                return m_childViewModel;
            }
            set
            {
                MonitorViewModelBase temp = null;
                if (m_childViewModel != null)
                {
                    // The outgoing child is cleaned up before the new one is stored, so its event
                    // registrations end before the switch.
                    temp = m_childViewModel;
                    //unregisters the events before switching
                    temp.Cleanup();
                }

                m_childViewModel = value;

                // Chart, overview and query views show the tabs. ShowAllTabs must run before
                // EnableDisableSystemTab, which may collapse System performance again. Every other
                // view, null included, hides all tabs.
                if (m_childViewModel is UniversalChartViewModel || 
                    m_childViewModel is ServerOverviewViewModel ||
                    m_childViewModel is QueryAnylizeViewModel)
                {
                    ShowAllTabs();
                    EnableDisableSystemTab();
                }
                else
                {
                    HideAllTabs();
                }

                if (!(m_childViewModel is ManageServersViewModel) ||
                    !(m_childViewModel is AlertViewModel))
                {
                    if ((NotificationType == NotificationType.Confirm) ||
                        (NotificationType == NotificationType.ConfirmError))
                    {
                        HideNotificationBar();
                    }
                }

                // IsDatabaseListVisible and IsChartViewModelActive are computed from the child, so
                // their changes are raised here too.
                RaisePropertyChanged(() => ChildViewModel);
                RaisePropertyChanged(() => IsDatabaseListVisible);
                RaisePropertyChanged(() => IsChartViewModelActive);
            }
        }

        /// <summary>
        /// Initializes SIGNALR server communication
        /// </summary>
        void InitializeSignalrHubs()
        {
            try
            {
                // The old connection is stopped first, or its handlers would go on receiving
                // every push beside the new connection's.
                if (m_hubConnection != null)
                {
                    m_hubConnection.Stop();
                }
                // All proxies come from this one new connection and are created, with their
                // handlers, before Start, as the SignalR client subscribes a hub proxy only on a
                // connection that has not started yet.
                m_hubConnection = GetNewHubConnection();

                m_serverHubProxy = m_hubConnection.CreateHubProxy("ServerHub");

                m_databaseHubProxy = m_hubConnection.CreateHubProxy("DatabaseHub");

                m_measurementHubProxy = m_hubConnection.CreateHubProxy("MeasurementHub");

                m_measuredValueHubProxy = m_hubConnection.CreateHubProxy("MeasuredValueHub");

                m_measurementConfigHubProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");

                m_alertHubProxy = m_hubConnection.CreateHubProxy("AlertHub");

                m_maintenancePeriodHubProxy = m_hubConnection.CreateHubProxy("MaintenancePeriodHub");

                m_serverHubProxy.On(
                    "ServiceStarted",
                    () =>
                    {
                        DisplayNotificationBar(NotificationType.Info,
                            GuiStrings.ServiceIsSuccessfullyLocated);
                    });

                m_serverHubProxy.On(
                    "ServiceStopped",
                    () =>
                    {
                        DisplayNotificationBar(NotificationType.Error, 
                            GuiStrings.ServiceIsNotLocated);
                    });

                // Server pushes: newServer adds, removedServer removes, and UpdatedServer replaces
                // the item and then recomputes every server's status from the service.
                m_serverHubProxy.On<MonitorServer>(
                    "newServer",
                    (res) =>
                    {
                        AddMonitoredServer(res);
                    });

                m_serverHubProxy.On<MonitorServer>("removedServer",
                    (res) => { RemoveMonitoredServer(res); });

                m_serverHubProxy.On<MonitorServer>(
                    "UpdatedServer",

                    (res) =>
                    {
                        UpdateMonitoredServer(res);
                        UpdateServerImageAndStatus();
                    });

                // A maintenance period change can alter any server's image, so all statuses are
                // recomputed.
                m_maintenancePeriodHubProxy.On("MaintenancePeriodUpdated", () =>
                {
                    UpdateServerImageAndStatus();
                });

                m_databaseHubProxy.On<MonitorServer>(
                    "UpdateDatabases",

                    (res) =>
                    {
                        // UpdateDatabases can come from the database hub or the measurement config
                        // hub. Both refresh that server's entry on the thread pool, and the
                        // returned task is not awaited, so its errors are not observed here.
                        Task.Run(() => { return UpdateServerDatabasesDictionary(res); });
                    });

                m_measurementConfigHubProxy.On<MonitorServer>(
                    "UpdateDatabases",

                    (res) => 
                    { 
                        Task.Run(() => { return UpdateServerDatabasesDictionary(res); }); 
                    });

                m_measuredValueHubProxy.On<byte[]>(
                "newMeasuredValues",
                (res) =>
                {
                    // The payload is a compressed, serialized list of measured values; only
                    // servers with an availability entry in it get a new status.
                    var measuredValues = res.DeserializeCompress<List<MonitorMeasuredValue>>();
                    UpdateServerImageAndStatus(measuredValues);
                });

                m_alertHubProxy.On<byte[]>(
                "NewAlerts",
                (res) =>
                {
                    // The alert payload is ignored, and all alerts are fetched again.
                    UpdateMonitorAlerts();
                });  

                ServicePointManager.DefaultConnectionLimit = 30;
                // Start is waited on synchronously, so the caller is blocked until the connection
                // is up or fails. A failure is logged and leaves the new, unstarted connection in
                // m_hubConnection.
                m_hubConnection.Start().Wait();
                //Send messages to nofify it's this client
                m_measuredValueHubProxy.Invoke("JoinMachineGroup");

                // JoinMachineGroup is sent without awaiting, and FillMeasurementDictionary runs on
                // after this returns, so measurement lookups give their defaults until it has
                // loaded.
                FillMeasurementDictionary();
            }
            catch (Exception ex)
            {
                // Only the message is logged; callers see no exception.
                Logger.Error("Error while trying to initialize communication hubs.", ex.Message);
            }
        }

        Task<MonitorMeasurementConfig> GetMonitorMeasurementConfigHelper(
            Guid serverId, Guid databaseId, Guid measurementId)
        {
            // Returns the invoke task unawaited, for the blocking wrapper below.
            return m_measurementConfigHubProxy.Invoke<MonitorMeasurementConfig>(
                 "GetMonitorMeasurementConfig", serverId, databaseId, measurementId);
        }

        /// <summary>
        /// Gets a measurement configuration for a server, database and measurement
        /// </summary>
        /// <param name="serverId">Id of the server to retrieve measurement config from</param>
        /// <param name="databaseId">Id of the database to retrieve measurement config for</param>
        /// <param name="measurementId">Id of the measurement to retrieve config for</param>
        /// <returns></returns>
        public MonitorMeasurementConfig GetMonitorMeasurementConfig(
            Guid serverId, Guid databaseId, Guid measurementId)
        {
            try
            {
                // Task.Run with a task-returning delegate unwraps to the inner task, so
                // task.Result blocks until the hub replies. Hub errors arrive wrapped in
                // AggregateException, are logged with the inner exception, and give null.
                var task = Task.Run(() => GetMonitorMeasurementConfigHelper(
                    serverId, databaseId, measurementId));

                return task.Result;
            }
            catch (AggregateException ae)
            {
                Logger.Error("Error retrieving data: {0}", ae.Message + ae.InnerException);
                return null;
            }
        }

        #endregion

        #region Properties (2)

        /// <summary>
        /// Gets a value indicating if database list should be visible
        /// </summary>
        public bool IsDatabaseListVisible
        {
            get
            {
                // Same test as IsChartViewModelActive: the child must be exactly a
                // UniversalChartViewModel.
                return (ChildViewModel != null) &&
                    (ChildViewModel.GetType() == typeof(UniversalChartViewModel));
            }
        }

        #endregion

        /// <summary>
        /// Fills measurement dictionary
        /// </summary>
        public async void FillMeasurementDictionary()
        {
            // The static dictionary is shared by all instances and static lookups. It stays empty
            // from here until the service replies, and Add throws on a duplicate measurement Id,
            // which ends the fill.
            m_measurementsDictionary.Clear();

            var result =
                m_measurementHubProxy.Invoke<IEnumerable<MonitorMeasurement>>(
                    "GetAllSupportedMeasurements");

            foreach (MonitorMeasurement measurement in await result)
            {
                m_measurementsDictionary.Add(measurement.Id, measurement);
            }
        }

        /// <summary>
        /// Returns the measurement unit class by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the measurement unit class</returns>
        public static string GetMeasurementUnitById(Guid id)
        {
            // Lookups give null, or a fixed default, for an id that is not loaded:
            // GetMeasurementTypeById gives NotSupported and GetMeasurementGroupById gives
            // SqlServer.
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id].UnitOfMeasurement;
            }
            return null;
        }

        /// <summary>
        /// Returns the measurement class by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the measurement class</returns>
        public static MonitorMeasurement GetMeasurementById(Guid id)
        {
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id];
            }
            return null;
        }

        /// <summary>
        /// Returns the measurement description by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the description</returns>
        public static string GetMeasurementDescriptionById(Guid id)
        {
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id].Description;
            }
            return null;
        }

        /// <summary>
        /// Returns the measurements by the measurement type
        /// </summary>
        /// <param name="type">Measurement type</param>
        /// <returns>Returns the measurement class</returns>
        public static List<MonitorMeasurement> GetMeasurementByType(MeasurementType type)
        {
            // Scans every cached measurement; a type with no match gives an empty list.
            List<MonitorMeasurement> list = new List<MonitorMeasurement>();
            foreach (MonitorMeasurement measurement in m_measurementsDictionary.Values)
            {
                if (measurement.Type == type)
                    list.Add(measurement);
            }
            return list;
        }

        /// <summary>
        /// Returns the measurement caption by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the measurement caption</returns>
        public static string GetMeasurementCaptionById(Guid id)
        {
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id].Caption;
            }
            return null;
        }

        /// <summary>
        /// Returns the measurement type by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the measurement type</returns>
        public static MeasurementType GetMeasurementTypeById(Guid id)
        {
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id].Type;
            }
            return MeasurementType.NotSupported;
        }

        /// <summary>
        /// Returns the measurement group by the measurement id as a key
        /// </summary>
        /// <param name="id">Measurement unit Id</param>
        /// <returns>Returns the measurement type</returns>
        public static MeasurementGroup GetMeasurementGroupById(Guid id)
        {
            if (m_measurementsDictionary.ContainsKey(id))
            {
                return m_measurementsDictionary[id].Group;
            }
            return MeasurementGroup.SqlServer;
        }

        /// <summary>
        /// Returns all supported measurements
        /// </summary>
        public static List<MonitorMeasurement> GetMeasurementsList()
        {
            // Returns a copy, so a later reload of the cache does not change a list already handed
            // out.
            return m_measurementsDictionary.Values.ToList();
        }

        /// <summary>
        /// Returns the user-defined (custom) measurements
        /// </summary>
        public static IEnumerable<MonitorMeasurement> GetCustomMeasurements()
        {
            // ToList takes a snapshot for the same reason.
            return m_measurementsDictionary.Values.Where(m => m.IsCustom).ToList();
        }

        /// <summary>
        /// Gets command for opening help page
        /// </summary>
        public RelayCommand CmdOpenHelpPage
        {
            get
            {
                if (m_cmdOpenHelpPage == null)
                {
                    m_cmdOpenHelpPage = new RelayCommand(() =>
                    {
                        OpenHelpPage();
                    });
                }
                return m_cmdOpenHelpPage;
            }
        }

        /// <summary>
        /// Opens help page in browser
        /// </summary>
        private void OpenHelpPage()
        {
            // Process.Start with a web address hands it to the shell's default handler; no process
            // is tracked.
            System.Diagnostics.Process.Start("http://knowledgebase.vendor.example/search/label/Monitor");
        }

        /// <summary>
        /// Gets command for opening support center page in browser
        /// </summary>
        public RelayCommand CmdOpenSupportCenterPage
        {
            get
            {
                if (m_cmdOpenSupportCenterPage == null)
                {
                    m_cmdOpenSupportCenterPage = new RelayCommand(() =>
                    {
                        OpenSupportCenterPage();
                    });
                }
                return m_cmdOpenSupportCenterPage;
            }
        }

        /// <summary>
        /// Opens support center page in browser
        /// </summary>
        private void OpenSupportCenterPage()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/support/");
        }

        /// <summary>
        /// Gets command for opening product page in browser
        /// </summary>
        public RelayCommand CmdOpenProductPage
        {
            get
            {
                if (m_cmdOpenProductPage == null)
                {
                    m_cmdOpenProductPage = new RelayCommand(() =>
                    {
                        OpenProductPage();
                    });
                }
                return m_cmdOpenProductPage;
            }
        }

        /// <summary>
        /// Opens product page in browser
        /// </summary>
        private void OpenProductPage()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/sql_tools_monitor.aspx");
        }

        /// <summary>
        /// Gets command for opening contact us page in browser
        /// </summary>
        public RelayCommand CmdOpenContactUsPage
        {
            get
            {
                if (m_cmdOpenContactUsPage == null)
                {
                    m_cmdOpenContactUsPage = new RelayCommand(() =>
                    {
                        OpenContactUsPage();
                    });
                }
                return m_cmdOpenContactUsPage;
            }
        }

        /// <summary>
        /// Opens contact us page in browser
        /// </summary>
        private void OpenContactUsPage()
        {
            System.Diagnostics.Process.Start("http://www.vendor.example/comp_contact.aspx");
        }

        /// <summary>
        /// Gets command for sending log file
        /// </summary>
        public RelayCommand CmdSendLogFile
        {
            get
            {
                if (m_cmdSendLogFile == null)
                {
                    m_cmdSendLogFile = new RelayCommand(() =>
                    {
                        OpenMailClient();
                    });
                }
                return m_cmdSendLogFile;
            }
        }

        /// <summary>
        /// Opens default mail client with prefilled text
        /// </summary>
        private void OpenMailClient()
        {
            // The subject joins the product name, the formatted version and " Logs". The mailto
            // text is used only as a fallback after a failed Mapi2 call.
            string subject = ProductInfo.ProductName + " " + ProductInfo.FormatVersion + " Logs";
            // HtmlAttributeEncode applies HTML attribute encoding to the subject, not URL
            // encoding.
            string body = string.Format("mailto:{0}?subject={1}&body=",
                "bugs@vendor.example", 
                HttpUtility.HtmlAttributeEncode(subject));

            // Runs before both archive steps, which write into MonitorLogTempFolderPath.
            FileSystem.MonitorLogTempFolder(true);
            string pathToClientFile = GetClientLog();
            // GetServerLog blocks until the service call ends and may show its own error box and
            // return null; sending then goes on with whichever archive exists.
            string pathToServerFile = GetServerLog();

            // The method stops here only when neither archive exists.
            if (pathToClientFile == null && pathToServerFile == null)
            {
                CustomMessageBox.Show(GuiStrings.LogFileWasNotFound,
                           PredefinedDialogLayout.Information, App.MainWindow);
                return;
            }

            try
            {
                // Without a registered mail client, the user is told where to send the logs and
                // the archive folder is opened instead.
                if (!IsDefaultMailClientInstalled())
                {
                    CustomMessageBox.Show(GuiStrings.DefaultEmailWasNotFound + "\n\n" +  
                        GuiStrings.SendLogFilesTo + "bugs@vendor.example. \n" + 
                        GuiStrings.ClickOKToOpenFolderWithArchivedLogs, 
                        PredefinedDialogLayout.Information, App.MainWindow);
                    OpenFolderWithArchivedLogs();
                    return;
                }
                
                string status = 
                    Mapi2.ShowMail("bugs@vendor.example",
                    subject, string.Empty, new string[] { pathToClientFile, pathToServerFile });

                // A non-empty status from Mapi2.ShowMail counts as failure. It is shown, the
                // mailto link is opened without attachments, and the archive folder is opened so
                // the files can be attached by hand.
                if (!string.IsNullOrEmpty(status))
                {
                    CustomMessageBox.Show(status, PredefinedDialogLayout.Error, App.MainWindow);
                    System.Diagnostics.Process.Start(body);
                    OpenFolderWithArchivedLogs();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the mail steps is logged, and the same manual route is
                // offered.
                Logger.Error("Error while trying to open default email client: {0}", ex.Message);

                CustomMessageBox.Show(GuiStrings.ErrorWhileTryingToOpenDefaultEmailClient + "\n\n" +
                   GuiStrings.SendLogFilesTo + "bugs@vendor.example. \n" + 
                   GuiStrings.ClickOKToOpenFolderWithArchivedLogs,
                   PredefinedDialogLayout.Error, App.MainWindow);
                OpenFolderWithArchivedLogs();
            }


        }

        /// <summary>
        /// Checks if there is a default mail client installed
        /// </summary>
        /// <returns>Value if a default mail client is installed</returns>
        bool IsDefaultMailClientInstalled()
        {
            bool result = false;

            // Reads the default value of the Mail clients key under the local machine hive; a
            // missing key or an empty default means no client.
            RegistryKey key = Registry.LocalMachine;
            RegistryKey clientKeys = key.OpenSubKey("SOFTWARE\\Clients\\Mail");

            if (clientKeys != null)
            {
                string mail = Convert.ToString(clientKeys.GetValue(""));
                if (!string.IsNullOrEmpty(mail))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Opens folder with archived logs
        /// </summary>
        private void OpenFolderWithArchivedLogs()
        {
            // The folder opened is TEMP under MonitorLogFolder.
            string folderWithLogPath = Path.Combine(FileSystem.MonitorLogFolder, "TEMP");
            System.Diagnostics.Process.Start(folderWithLogPath); 
        }
       
        /// <summary>
        /// Gets log data from monitor client
        /// </summary>
        string GetClientLog()
        {
            // Only the top folder is searched; the "*.log*" pattern also matches rotated names
            // such as app.log.1. A folder with no match returns null.
            string[] filePaths = Directory.GetFiles(FileSystem.MonitorLogFolder, "*.log*");
       
            if (filePaths.Length == 0)
            {
                return null;
            }

            string archivedFileName = Path.Combine(FileSystem.MonitorLogTempFolderPath,
                "EvvoNoClientLogs.zip");

            using (ZipArchive archive = ZipFile.Open(
                archivedFileName, ZipArchiveMode.Create))
            {
                foreach (string file in filePaths)
                {
                    // Each file is stored under its bare file name.
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
            return archivedFileName;
        }

        /// <summary>
        /// Gets log data from monitor service
        /// </summary>
        /// <returns>Path to the archived service logs, or null if there are none</returns>
        string GetServerLog()
        {
            // Waits on the async fetch through Task.Run and Result, so this method blocks until
            // the service call ends.
            var task = Task.Run(() => { return GetServerLogData(); });
            byte[] zippedLogsData = task.Result.Item1;
            string errorMessage = task.Result.Item2;

            // An error message means the service could not be reached or the call failed; the user
            // is told, and no service archive is produced.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                CustomMessageBox.Show(GuiStrings.CouldNotConnectToMonitorService,
                    PredefinedDialogLayout.Error, App.MainWindow);
                return null;
            }

            // Null data without an error comes when client and service share a machine (see
            // GetServerLogData); no service archive is written then.
            if(zippedLogsData == null)
            {
                return null;
            }

            string archivedFileName = Path.Combine(FileSystem.MonitorLogTempFolderPath,
                "EvvoNoServerLogs.zip");

            // FileMode.Create overwrites an archive left by an earlier send.
            using (var fileStream = new FileStream(
                archivedFileName, System.IO.FileMode.Create, 
                System.IO.FileAccess.Write))
            {
                fileStream.Write(zippedLogsData, 0, zippedLogsData.Length);
            }
            return archivedFileName;
        }

        #region Service Log Extraction

        /// <summary>
        /// Returns the zipped up log files along with any error message
        /// </summary>
        /// <returns>Tuple with log files and error message</returns>
        async Task<Tuple<byte[], string>> GetServerLogData()
        {
            string errorMessage = null;
            HubConnection hubConnection = null;
            try
            {
                // Uses a connection of its own, which finally stops whatever happens.
                hubConnection = GetNewHubConnection();

                IHubProxy serverHubProxy = hubConnection.CreateHubProxy(
                    "ServerHub");
                ServicePointManager.DefaultConnectionLimit = 30;

                // Start is waited on synchronously inside this async method.
                hubConnection.Start().Wait();
                // When the service reports that it runs on this machine, no bytes are requested,
                // and (null, null) is returned.
                var isLocalhost = await IsLocalhost(serverHubProxy);
                if (isLocalhost)
                {
                    return new Tuple<byte[], string>(null, errorMessage);
                }

                // The service sends its log files as one byte array, which GetServerLog writes out
                // as is.
                byte[] result = await
                     serverHubProxy.Invoke<byte[]>(
                     "GetServerLogFiles");

                return new Tuple<byte[], string>(result, null);
            }
            catch (Exception e)
            {
                Logger.Error("Error while trying to connect to service: {0}",e.Message);
                // The exception message goes back to GetServerLog as the error part of the tuple.
                errorMessage = e.Message;
            }
            finally
            {
                if (hubConnection != null)
                    hubConnection.Stop();
            }

            return new Tuple<byte[], string>(null, errorMessage);
        }

        /// <summary>
        /// Checks if the monitor client and monitor service are on the same machine
        /// </summary>
        /// <param name="serverHubProxy">Monitor service hub to connect to</param>
        /// <returns>Value if the client and service are one the same machine</returns>
        async Task<bool> IsLocalhost(IHubProxy serverHubProxy)
        {
            string serviceHost;
            // The service host comes from the saved location file when one exists, otherwise from
            // the signalrHost application setting.
            if (ServiceLocationInfo.FileExists())
            {
                ServiceLocationInfo info = ServiceLocationInfo.Load();
                serviceHost = info.ServiceHost;
            }
            else
            {
                // That host and Dns.GetHostName are sent to the service's IsLocalhost, which gives
                // the answer.
                serviceHost = ConfigurationManager.AppSettings.Get("signalrHost");
            }

            //returns if the client and service are on the same machine
            return await serverHubProxy.Invoke<bool>(
                "IsLocalhost", serviceHost, Dns.GetHostName());
        }

        #endregion
    }
}
