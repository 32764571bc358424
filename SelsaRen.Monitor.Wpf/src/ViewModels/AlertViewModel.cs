/*
 * Keeps a grouped, live list of server alerts and lets the user resolve them, open the measurement
 * configuration behind an alert, or chart its data. The constructor creates an empty collection,
 * opens one SignalR connection with four hub proxies, subscribes to the "NewAlerts" push and then
 * loads the current alerts. Incoming alerts are merged into groups keyed by caption, and each
 * child is keyed by server, database and measurement ids. Per-group ResolveAll flags feed the
 * tri-state SelectAll and the main view model's unsaved-changes flag. Resolving sends the selected
 * ids to the hub and rebuilds the groups from what remains.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using SelsaRen.Monitor.Wpf.ViewModels.Alerts;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.Views.Data;
using SelsaRen.Common.Logging;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Handle all server alerts
    /// </summary>
    public class AlertViewModel : MonitorViewModelBase
    {
        #region Fields

        /// <summary>
        /// Lock taken by GroupList and HasChanges around their enumeration of m_alerts.
        /// </summary>
        private object m_locker = new object();
        /// <summary>
        /// Backing store for Alerts; GetAllAlerts and ProcessNewAlerts skip their work while this
        /// is null.
        /// </summary>
        private ThreadSafeObservableCollection<MonitorAlertGroup> m_alerts;
        /// <summary>
        /// Enabled devices of one machine, replaced by each InitializeDevices call and filtered by
        /// device type in ViewChart.
        /// </summary>
        private List<MonitorDevices> m_machineDevices;

        /// <summary>
        /// The single connection that all four proxies share; it is stopped in Cleanup.
        /// </summary>
        private HubConnection m_hubConnection;
        private IHubProxy m_alertHubProxy;
        private IHubProxy m_serverHubProxy;
        private IHubProxy m_measurementHubProxy;
        private IHubProxy m_measurementConfigHubProxy;

        private string m_dictionaryKey;
        private string m_selectedServer;
        private MonitorConfigUI m_selectedConfigData;
        private ChartViewModel m_selectedChartData;

        /// <summary>
        /// Starts hidden, becomes visible once a configuration or chart is shown, and is hidden
        /// again after alerts are resolved.
        /// </summary>
        private Visibility m_isServerAlertSelected = Visibility.Hidden;
        #endregion
        #region Init/Cleanup
        /// <summary>
        /// Initializes a new instance of the AlertViewModel class.
        /// </summary>
        public AlertViewModel()
        {
            // Order matters: the collection must exist before GetAllAlerts, which returns early on
            // null, and the hub proxies must exist before GetAllAlerts invokes the alert hub.
            InitializeChildViewModels();
            InitializeSignalrHubs();
            GetAllAlerts();
        }

        #endregion // Init/Cleanup
        #region Properties
        /// <summary>
        /// Collection of all alerts
        /// </summary>
        public ThreadSafeObservableCollection<MonitorAlertGroup> Alerts
        {
            get
            {
                return m_alerts;
            }
            set
            {
                m_alerts = value;
                // SelectAll is raised as well because its tri-state value is computed from the new
                // collection.
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => Alerts);
            }
        }

        /// <summary>
        /// Resolve all alerts
        /// </summary>
        public bool? SelectAll
        {
            get
            {
                // Worked cases: no groups, or every group false, gives false; groups [true, true]
                // give true; [true, false] give null, the indeterminate state of a tri-state
                // checkbox.
                if (m_alerts.Count == 0 || m_alerts.All(p => p.ResolveAll == false))
                {
                    return false;
                }
                if (m_alerts.All(p => p.ResolveAll == true))
                {
                    return true;
                }
                return null;
            }
            set
            {
                foreach (MonitorAlertGroup group in m_alerts)
                {
                    // Null from an indeterminate checkbox is treated as false, so clicking a mixed
                    // state clears every group.
                    group.ResolveAll = value.HasValue && value.Value;
                }
                RaisePropertyChanged(() => SelectAll);
            }
        }
        /// <summary>
        /// Check if there are any alerts
        /// </summary>
        public Visibility HaveAlerts
        {
            get
            {
                if (m_alerts.Count == 0)
                {
                    // Re-evaluated only when GetAllAlerts, ProcessNewAlerts or ResolveSelectedAlerts
                    // raise it.
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Dictionary key
        /// </summary>
        public string DictionaryKey
        {
            get
            {
                return m_dictionaryKey;
            }
            set
            {
                m_dictionaryKey = value;
                RaisePropertyChanged(() => DictionaryKey);
            }
        }

        /// <summary>
        /// Selected server
        /// </summary>
        public string SelectedServer
        {
            get
            {
                return m_selectedServer;
            }
            set
            {
                m_selectedServer = value;
                RaisePropertyChanged(() => SelectedServer);
            }
        }

        /// <summary>
        /// Alert server measurement configuration for view
        /// </summary>
        public MonitorConfigUI SelectedConfigData
        {
            get
            {
                return m_selectedConfigData;
            }
            set
            {
                m_selectedConfigData = value;
                RaisePropertyChanged(() => SelectedConfigData);
            }
        }

        /// <summary>
        /// Measurement chart
        /// </summary>
        public ChartViewModel SelectedChartData
        {
            get
            {
                return m_selectedChartData;
            }
            set
            {
                m_selectedChartData = value;
                RaisePropertyChanged(() => SelectedChartData);
            }
        }

        /// <summary>
        /// Check if some alert is selected
        /// </summary>
        public Visibility IsServerAlertSelected
        {
            get
            {
                return m_isServerAlertSelected;
            }
            set
            {
                m_isServerAlertSelected = value;
                RaisePropertyChanged(() => IsServerAlertSelected);
            }
        }

        #endregion //Properties

        #region Methods
        /// <summary>
        /// Check for change
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a group's ResolveAll change matters here; the unsaved-changes flag and the
            // SelectAll tri-state are both recomputed from it.
            if (e.PropertyName == "ResolveAll")
            {
                HasChanges();
                RaisePropertyChanged(() => SelectAll);
            }
        }

        /// <summary>
        /// Initialize all child view models
        /// </summary>
        private void InitializeChildViewModels()
        {
            // Cleared by GetAllAlerts when its load finishes, or by InitializeSignalrHubs if the
            // connection cannot be set up.
            IsBusy = true;
            Alerts = new ThreadSafeObservableCollection<MonitorAlertGroup>();
        }

        /// <summary>
        /// Initialize machine devices by machine id
        /// </summary>
        /// <param name="machineId">Current machine id</param>
        private void InitializeDevices(Guid machineId)
        {
            m_machineDevices = new List<MonitorDevices>();
            // Blocks on Result until the hub answers; ViewChart calls this from its Task.Run
            // thread, so the wait happens there.
            IEnumerable<MonitorDevices> devices = m_measurementConfigHubProxy.Invoke<IEnumerable<Crd.Api.PocoObjects.MonitorDevices>>("GetDevicesMachine", machineId).Result;

            // A null reply leaves the list empty, so the chart then gets no devices.
            if (devices == null)
            {
                return;
            }

            foreach (MonitorDevices device in devices)
            {
                // Disabled devices are dropped and never reach the chart data source.
                if (device.Enabled)
                {
                    m_machineDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// Check if any alert is selected
        /// </summary>
        public void HasChanges()
        {
            lock (m_locker)
            {
                // A group counts as changed when its ResolveAll is true or any of its items has
                // Resolve set. Each such group calls NotifyIfChangesAreMade(true), so two marked
                // groups give two calls. Nothing here reports false; DiscardChanges and
                // ResolveSelectedAlerts clear the flag.
                foreach (MonitorAlertGroup group in m_alerts)
                {
                    if (group.ResolveAll != true && !group.Items.Any(p => p.Resolve))
                    {
                        continue;
                    }
                    ViewModelLocator.Main.NotifyIfChangesAreMade(true);
                }
            }
        }

        /// <summary>
        /// Get all alerts
        /// </summary>
        private async void GetAllAlerts()
        {
            try
            {
                if (m_alerts == null)
                {
                    return;
                }
                // async void, so the caller gets control back at this await; the grouping and
                // notifications below run once the hub replies.
                IEnumerable<MonitorAlertView> data = await m_alertHubProxy.Invoke<IEnumerable<MonitorAlertView>>("GetAllAlerts");
                GroupList(data);
                // GroupList adds silently, so the view is told once the alerts are grouped.
                m_alerts.ForceNotifyCollectionChange();
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => HaveAlerts);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem during the receiving of alerts .", ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the busy indicator set in
                // InitializeChildViewModels is always cleared here.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Group a list of alerts
        /// </summary>
        /// <param name="data">List which will be grouped</param>
        private void GroupList(IEnumerable<MonitorAlertView> data)
        {
            lock (m_locker)
            {
                if (data == null)
                {
                    return;
                }
                // Each raw alert is wrapped in MonitorAlertViewData before grouping;
                // ResolveSelectedAlerts also passes such items back in.
                var groupData = data.Select(p => new MonitorAlertViewData(p)).ToList();
                foreach (MonitorAlertViewData item in groupData)
                {
                    // Groups are matched by Caption alone. Example: two alerts with the same
                    // caption but different ServerId land in one group as two children.
                    MonitorAlertGroup group = m_alerts.FirstOrDefault(p => p.Caption == item.Caption);
                    if (group == null)
                    {
                        group = new MonitorAlertGroup(item);
                        // Subscribing here is how ResolveAll changes on any group reach
                        // group_PropertyChanged.
                        group.PropertyChanged += group_PropertyChanged;
                        // No change notification is raised here. The view is refreshed by
                        // ForceNotifyCollectionChange, which GetAllAlerts and
                        // ResolveSelectedAlerts call after grouping.
                        m_alerts.AddNoNotify(group);
                    }
                    // A child's identity is the triple of ServerId, DatabaseId and MeasurementId.
                    // If the same triple arrives again, the existing child is kept and only its
                    // counts and end time are overwritten below.
                    MonitorAlertViewData child = group.Items.FirstOrDefault(p => p.ServerId == item.ServerId && p.DatabaseId == item.DatabaseId && p.MeasurementId == item.MeasurementId);
                    if (child == null)
                    {
                        group.Add(item);
                        child = item;
                    }
                    // The counts are replaced, not summed: an existing child with 3 high alerts
                    // that receives an update with 5 shows 5.
                    child.LowAlerts = item.LowAlerts;
                    child.MediumAlerts = item.MediumAlerts;
                    child.HighAlerts = item.HighAlerts;
                    child.ToTime = item.ToTime;
                }
            }
        }

        /// <summary>
        /// Get all alerts
        /// </summary>
        private void ProcessNewAlerts()
        {
            try
            {
                if (m_alerts == null)
                {
                    return;
                }
                // GetAllAlerts is async void and returns at its first await, so the notifications
                // below fire right away; GetAllAlerts raises its own once the new data is grouped.
                GetAllAlerts();
                m_alerts.ForceNotifyCollectionChange();
                RaisePropertyChanged(() => Alerts);
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => HaveAlerts);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem during the receiving of alerts .", ex.Message);
            }
        }

        /// <summary>
        /// View measurement configuration settings
        /// </summary>
        /// <param name="serverId">Selected server id</param>
        /// <param name="measurementId">Selected measurement id</param>
        /// <param name="dbId">Selected database id</param>
        public void ViewMeasurementConfigSettings(Guid serverId, Guid measurementId, Guid? dbId)
        {
            // Cleared when the chart that the caller loads next is done or has failed.
            IsBusy = true;
            // Guid.Empty stands for "no database" when the alert has no database id.
            Guid monitoredObjectId = Guid.Empty;

            if (dbId != null)
            {
                // The nullable id goes through its string form and is parsed back into a Guid.
                monitoredObjectId = new Guid(dbId.ToString());
            }
            MonitorMeasurementConfig config = null;
            MonitorMeasurement measurement = null;
            try
            {
                config = ViewModelLocator.Main.GetMonitorMeasurementConfig(serverId, monitoredObjectId,
                    measurementId);
                // If either lookup throws, the error is logged and config or measurement stays
                // null; MonitorConfigUI is still built from them.
                measurement = MainViewModel.GetMeasurementById(measurementId);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem getting measurement config and measurement for selected alert: {0}", ex.Message);
            }
            SelectedConfigData = new MonitorConfigUI(config, measurement, null);
            IsServerAlertSelected = Visibility.Visible;
        }

        /// <summary>
        /// View measurement chart
        /// </summary>
        /// <param name="serverId">Selected server id</param>
        /// <param name="measurementId">Selected measurement id</param>
        /// <param name="dbId">Selected database id</param>
        /// <param name="fromTime">Chart from time</param>
        /// <param name="toTime">Chart to time</param>
        public void ViewChart(Guid serverId, Guid measurementId, Guid? dbId, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            // The whole chart load runs on a pool thread, so the blocking hub call in
            // InitializeDevices does not hold up the caller.
            Task.Run(() =>
            {
                try
                {
                    Guid monitoredObjectId = Guid.Empty;

                    if (dbId != null)
                    {
                        monitoredObjectId = new Guid(dbId.ToString());
                    }

                    // An alert covering a single instant gets a two-hour window, e.g. 10:00–10:00
                    // becomes 09:00–11:00.
                    if (fromTime == toTime)
                    {
                        fromTime = fromTime.AddHours(-1);
                        toTime = toTime.AddHours(1);
                    }

                    TimeSpan diff = toTime - fromTime;

                    // Evaluated after the widening above, so only windows that were already short
                    // are affected. Example: 10:00–10:30 is 0.5 hours and becomes 09:00–10:30.
                    if (diff.TotalHours < 1)
                    {
                        fromTime = fromTime.AddHours(-1);
                    }

                    MonitorMeasurement measurement = MainViewModel.GetMeasurementById(measurementId);

                    ChartDataSourceConfig dataSource;
                    // Per-runtime-detail measurements are charted per device of the server's
                    // machine rather than per monitored object, so the machine's device list is
                    // loaded first.
                    if (measurement.Settings == MeasurementSettings.DetailsPerRuntime)
                    {
                        MonitorDeviceType type;
                        IEnumerable<HierarchyItem> query = ViewModelLocator.Main.MonitoredServers;
                        // Finds the hierarchy item whose model is the MonitorServer with the
                        // alert's server id; that server's MachineId selects the devices.
                        MonitorServer server = query.SingleOrDefault(i => i.Model is MonitorServer && ((MonitorServer)i.Model).Id == serverId).Model as MonitorServer;
                        InitializeDevices(server.MachineId);
                        // Device type choice: the network bytes-total measurement maps to
                        // NetworkAdapter, any measurement in the Disk group to LogicalDisk, and
                        // everything else to CPU.
                        if (measurement.Id == MeasurementGuid.PcNetworkInterfaceBytesTotalPerSec) //Network
                        {
                            type = MonitorDeviceType.NetworkAdapter;
                        }
                        else if (measurement.Group == MeasurementGroup.Disk) //Disk
                        {
                            type = MonitorDeviceType.LogicalDisk;
                        }
                        else //CPU
                        {
                            type = MonitorDeviceType.CPU;
                        }
                        // Guid.Empty is passed as the monitored object here; the device list
                        // filtered to the chosen type is passed as well.
                        dataSource = new ChartDataSourceConfig(serverId, Guid.Empty, measurement.Id,
                            m_machineDevices.Where(o => o.DeviceType == type).ToList(), true, true, false, null);
                    }
                    else
                    {
                        // For other measurements the database id, or Guid.Empty, identifies the
                        // charted object and no device list is passed.
                        dataSource = new ChartDataSourceConfig(serverId, monitoredObjectId,
                        measurementId, null, true, false, false, null);
                    }

                    SelectedChartData = new ChartViewModel(MainViewModel.GetMeasurementCaptionById(measurementId),
                        new[] { dataSource }, new DateFilter(fromTime, toTime));
                    // The panel becomes visible only when the chart was built; on an exception
                    // just the log entry is written.
                    IsServerAlertSelected = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    Logger.Error("Problem loading the chart for the selected alert: {0}", ex.Message);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Discard all changes on the alert view
        /// </summary>
        public void DiscardChanges()
        {
            // Goes through the SelectAll setter, so every group's ResolveAll becomes false.
            SelectAll = false;
            ViewModelLocator.Main.NotifyIfChangesAreMade(false);
        }

        /// <summary>
        /// Resolve selected alerts
        /// </summary>
        public void ResolveSelectedAlerts()
        {
            try
            {
                // Only the three ids that make up a child's key are sent; the query is lazy and is
                // materialized by ToList in the call below.
                IEnumerable<MonitorAlertView> selectedAlerts = m_alerts.SelectMany(p => p.Items).Where(q => q.Resolve).Select(q => new MonitorAlertView { ServerId = q.ServerId, DatabaseId = q.DatabaseId, MeasurementId = q.MeasurementId });

                //using Invoke instead of await, we faster can have changes inside alert view
                m_alertHubProxy.Invoke<bool>("DeleteSelectedAlerts", selectedAlerts.ToList());

                // Lets the main view model refresh its own alert state after the delete request
                // has been sent.
                ViewModelLocator.Main.UpdateMonitorAlerts();

                IEnumerable<MonitorAlertViewData> selected = m_alerts.SelectMany(p => p.Items).Where(q => q.Resolve);

                // A separate list copy, so removing items from it does not disturb the enumeration
                // of selected over m_alerts.
                List<MonitorAlertViewData> remainingAlerts = m_alerts.SelectMany(p => p.Items).ToList();

                foreach (MonitorAlertViewData alert in selected)
                {
                    remainingAlerts.Remove(alert);
                }
                // A fresh collection replaces the old one; the setter raises Alerts and SelectAll.
                // Regrouping the remaining items then drops groups whose children were all
                // resolved.
                Alerts = new ThreadSafeObservableCollection<MonitorAlertGroup>();
                GroupList(remainingAlerts);

                m_alerts.ForceNotifyCollectionChange();
                RaisePropertyChanged(() => Alerts);
                RaisePropertyChanged(() => HaveAlerts);
                IsServerAlertSelected = Visibility.Hidden;
                // Everything still marked was just resolved, so the unsaved-changes flag is
                // cleared.
                ViewModelLocator.Main.NotifyIfChangesAreMade(false);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem with resolving alerts.", ex.Message);
            }
        }

        /// <summary>
        /// Update selected server alert measurement configuration
        /// </summary>
        /// <param name="data">Measurement configuration which should be updated</param>
        /// <param name="changeSettingsForAllSevers">Check if we want to change settings for all servers</param>
        public async void SaveMeasurementConfigSettings(MonitorConfigUI data, bool changeSettingsForAllSevers)
        {
            try
            {
                List<MonitorMeasurementConfig> dataSource = new List<MonitorMeasurementConfig>();

                // The values are copied onto every stored config for this measurement.
                if (changeSettingsForAllSevers)
                {
                    // The hub's stored configurations for this measurement; the eight edited
                    // fields are copied onto each one, so three stored configs mean three updated
                    // configs.
                    IEnumerable<MonitorMeasurementConfig> configsMeasurement = await m_measurementConfigHubProxy.Invoke<IEnumerable<MonitorMeasurementConfig>>("GetAllMonitorMeasurementConfigsForMeasurement", data.MeasurementId);

                    if (configsMeasurement != null)
                    {
                        
                        foreach (MonitorMeasurementConfig config in configsMeasurement)
                        {
                            config.Enabled = data.Enabled;
                            config.AlertEnabled = data.AlertEnabled;
                            config.AlertOperator = data.AlertOperator;
                            config.AlertThresholdCounter = data.AlertThresholdCounter;
                            config.AlertThresholdValueLow = data.AlertThresholdValueLow;
                            config.AlertThresholdValueMedium = data.AlertThresholdValueMedium;
                            config.AlertThresholdValueHigh = data.AlertThresholdValueHigh;
                            config.Period = data.Period;

                            dataSource.Add(config);
                        }
                    }
                }
                else
                {
                    // Only this alert's configuration is sent, rebuilt from the edited values
                    // together with its ids.
                    MonitorMeasurementConfig newData = new MonitorMeasurementConfig()
                    {
                        Id = data.Id,
                        GroupId = data.GroupId,
                        MachineId = data.MachineId,
                        ServerId = data.ServerId,
                        DatabaseId = data.DatabaseId,
                        MeasurementId = data.MeasurementId,
                        Enabled = data.Enabled,
                        AlertEnabled = data.AlertEnabled,
                        AlertOperator = data.AlertOperator,
                        AlertThresholdCounter = data.AlertThresholdCounter,
                        AlertThresholdValueLow = data.AlertThresholdValueLow,
                        AlertThresholdValueMedium = data.AlertThresholdValueMedium,
                        AlertThresholdValueHigh = data.AlertThresholdValueHigh,
                        Period = data.Period,
                    };

                    dataSource.Add(newData);
                }

                //Update settings inside database
                bool alertConfigurationIsValid;

                // When the all-servers fetch returns null or nothing, there is nothing to save and
                // the method ends with no message.
                if (dataSource != null && dataSource.Count() > 0)
                {
                    bool hasInvalidThresholds = false;
                    string errorMessageInvalidThresholds = string.Empty;

                    // Validation runs once on the edited values only, whatever the number of
                    // configs they are copied to. The ref string may already hold text that the
                    // lines below extend.
                    alertConfigurationIsValid = data.HasValidAlertConfiguration(ref errorMessageInvalidThresholds);

                    if (!alertConfigurationIsValid)
                    {
                        hasInvalidThresholds = true;
                    }

                    if (hasInvalidThresholds)
                    {
                        // The message gains the metric's caption and a prompt on a new line before
                        // it is shown in the notification bar; nothing is sent to the hub in this
                        // case.
                        errorMessageInvalidThresholds += string.Format(GuiStrings.MetricHasInvalidAlertThresholdValues, data.Caption);
                        errorMessageInvalidThresholds += "\n" + GuiStrings.PleaseCorrectTheSettingsAndTryAgain;
                        ViewModelLocator.Main.DisplayNotificationBar(NotificationType.ConfirmError, errorMessageInvalidThresholds);
                    }
                    else
                    {
                        // Valid settings are sent as one batch, the notification bar is hidden,
                        // and the unsaved-changes flag is re-evaluated.
                        await m_measurementConfigHubProxy.InvokeLarge("UpdateConfiguration", dataSource);
                        ViewModelLocator.Main.HideNotificationBar();
                        HasChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Problem with saving measurements settings: {0}", ex.Message);
            }
        }
        #endregion // Methods

        #region Signalr
        /// <summary>
        /// Initialize Signalr hubs
        /// </summary>
        private void InitializeSignalrHubs()
        {
            try
            {
                // A null connection is turned into an exception so that the catch below logs it
                // and clears IsBusy.
                m_hubConnection = GetNewHubConnection();
                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }
                // The proxies are created and the NewAlerts handler is registered before Start,
                // because the SignalR client sets up hub subscriptions when the connection starts.
                m_alertHubProxy = m_hubConnection.CreateHubProxy("AlertHub");
                m_serverHubProxy = m_hubConnection.CreateHubProxy("ServerHub");
                m_measurementHubProxy = m_hubConnection.CreateHubProxy("MeasurementHub");
                m_measurementConfigHubProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");
                // Captures the current synchronization context, i.e. the constructor's thread, so
                // pushed alerts can be handled there.
                System.ComponentModel.AsyncOperation operation = AsyncOperationManager.CreateOperation(null);

                // The byte payload is ignored; each push only posts ProcessNewAlerts back to the
                // captured context.
                m_alertHubProxy.On<byte[]>("NewAlerts", res => operation.Post(c => ProcessNewAlerts(), null));

                // Raises the process-wide limit on concurrent HTTP connections per host for the
                // .NET HTTP stack.
                ServicePointManager.DefaultConnectionLimit = 30;

                // Blocks the constructor until the connection is up; a failure surfaces as an
                // exception caught below.
                m_hubConnection.Start().Wait();

                // Not awaited, so construction carries on without waiting for the server's reply.
                m_alertHubProxy.Invoke("NewAlerts", new byte[0]);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Logger.Error("Problem when trying to initialize communication hubs inside the DatabaseGeneralViewModel.", ex.Message);
            }
        }
        #endregion
        #region Cleanup

        /// <summary>
        /// Clean up viewmodel
        /// </summary>
        public override void Cleanup()
        {
            // Null when GetNewHubConnection returned nothing, in which case there is no connection
            // to stop.
            if (m_hubConnection != null)
            {
                m_hubConnection.Stop();
            }
            base.Cleanup();
        }
        #endregion //Cleanup
    }
}
