/*
 * Backs a panel of charts and status labels for one monitored server, or for one of its databases
 * when a database list is given. The constructor must open a SignalR connection first, because the
 * initializers after it read hub proxies to load the calendar start, the machine devices and the
 * server configuration. It then builds one chart child view model per ChartViewModelData and fills
 * the server status, database status and alert counters. After that, pushed measured values update
 * the charts and both status labels, and pushed alerts trigger a recount. Cleanup stops the
 * connection and cleans the chart children.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Crd.Types.Entities;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Base;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;
using Telerik.Windows.Controls.ChartView;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNet.SignalR.Client;
using Telerik.Windows.Controls.Docking;
using System.Net;
#endregion

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    ///<summary>
    ///UniversalChartViewModel with child view models
    ///See http://www.galasoft.ch/mvvm/getstarted
    ///</summary>
    
    internal class UniversalChartViewModel : MonitorViewModelBase
    {
        #region Fields

        private MonitorServer m_server;
        private List<ChartViewModelData> m_chartDataList;
        private ObservableCollection<MonitorDatabase> m_databaseList;
        private MonitorDatabase m_selectedDatabase;
        private bool m_isDatabasePerformance;
        private MainControlTabType m_selectedTabType;
        /// <summary>
        /// Starts as GuiStrings.NA rather than null, so InitializeDatabaseStatus can call Equals on
        /// it before the first availability result arrives.
        /// </summary>
        private string m_serverStatus = GuiStrings.NA;
        private string m_serverStatusImage = "";
        private string m_databaseStatus = GuiStrings.NA;
        /// <summary>
        /// Written only through the IsDatabaseStatusVisible setter, which forces Collapsed unless
        /// this is a database panel with a selected database.
        /// </summary>
        private Visibility m_isDatabaseStatusVisible = Visibility.Collapsed;
        private string m_systemMemory;
        private string m_maxServerMemory;
        private string m_minServerMemory;
        private string m_networkPacketSize;
        private string m_highAlertsCountString;
        private string m_mediumAlertsCountString;
        private string m_lowAlertsCountString;
        private double m_chartWidth;
        private double m_chartHeight;
        private Visibility m_leftArrowsVisibility;

        /// <summary>
        /// One connection per instance, created in InitializeSignalrHubs and stopped in Cleanup. If
        /// creation fails, every proxy below stays null, and each hub call then throws into its
        /// caller's catch block.
        /// </summary>
        private HubConnection m_hubConnection;
        private IHubProxy m_alertHubProxy;
        private IHubProxy m_serverHubProxy;
        private IHubProxy m_measuredValueHubProxy;
        private IHubProxy m_measurementHubProxy;
        private IHubProxy m_measurementConfigHubProxy;

        /// <summary>
        /// Holds only the enabled devices of the server's machine. Multi-instance charts pick their
        /// network adapters or logical disks from this list.
        /// </summary>
        List<MonitorDevices> m_machineDevices = new List<MonitorDevices>();

        //Calendar
        private DateTimeOffset m_selectedDayToShow = DateTimeOffset.Now;
        /// <summary>
        /// Stays at the construction time unless the hub returns the first measured date for the
        /// server.
        /// </summary>
        private DateTimeOffset m_calendarMinimumValue = DateTimeOffset.Now;

        private Visibility m_rightArrowsVisibility = Visibility.Hidden;
        #endregion

        #region Constructors

        public UniversalChartViewModel(MonitorServer server, List<ChartViewModelData> chartData, ObservableCollection<MonitorDatabase> databases = null)
        {
            // Must be set before InitializeSignalrHubs, which refuses to build hubs for a null
            // server.
            Server = server;

            ChartDataList = chartData;

            // A null database list marks a machine-level panel: IsDatabasePerformance stays false
            // and the database status stays collapsed.
            if (databases != null)
            {
                IsDatabasePerformance = true;
                DatabaseList = databases;

                if (DatabaseList.Count != 0)
                {
                    // Picks the alphabetically first database, so "Sales" and "Accounting" select
                    // "Accounting". The hub proxies are still null here, so the setter skips the
                    // database status and only runs UpdateChildViewModels.
                    SelectedDatabase = DatabaseList.OrderBy(d => d.DatabaseName).ElementAt(0);
                    // Set after SelectedDatabase, because the visibility setter collapses the
                    // label while no database is selected.
                    IsDatabaseStatusVisible = Visibility.Visible;
                }
            }

            SelectedTabType = ViewModelLocator.Main.SelectedMainControlTab.TabType;

            // The order matters: hubs come first for the next three calls, and devices come before
            // child view models because multi-instance charts take MachineDevices.
            // InitializeServerStatus and InitializeDatabaseStatus are async void, so they may
            // still be running when the constructor returns.
            InitializeSignalrHubs();
            InitializeCalendarMinimumValue();
            InitializeDevices();
            InitializeChildViewModels();
            InitializeServerStatus();
            InitializeDatabaseStatus();
            InitializeServerConfigurations();
            InitializeAlerts();

        }
        #endregion

        #region Properties

        public MonitorServer Server
        {
            get
            {
                return m_server;
            }
            set
            {
                m_server = value;
            }
        }

        public List<ChartViewModelData> ChartDataList
        {
            get { return m_chartDataList; }
            set { m_chartDataList = value; }
        }

        public ObservableCollection<MonitorDatabase> DatabaseList
        {
            get { return m_databaseList; }
            set
            {
                m_databaseList = value;
                RaisePropertyChanged(() => DatabaseList);
            }
        }

        public MonitorDatabase SelectedDatabase
        {
            get { return m_selectedDatabase; }
            set
            {
                m_selectedDatabase = value;
                RaisePropertyChanged(() => SelectedDatabase);

                // After construction, choosing another database reloads its status from the hub
                // and rebuilds every chart child for the new database id.
                if (m_selectedDatabase != null)
                {
                    //Hubs are not initialized yet while the constructor selects the first database
                    if (m_measuredValueHubProxy != null)
                    {
                        InitializeDatabaseStatus();
                    }
                    UpdateChildViewModels();
                }

                
            }
        }

        public bool IsDatabasePerformance
        {
            get { return m_isDatabasePerformance; }
            // Raises no change notification; within this class it is set only by the constructor.
            set
            {
                m_isDatabasePerformance = value;
            }
        }

        public MainControlTabType SelectedTabType
        {
            get { return m_selectedTabType;}
            set
            {
                m_selectedTabType = value;
                RaisePropertyChanged(() => SelectedTabType);
            }
        }

        /// <summary>
        /// Number of rows is the number of charts plus two
        /// </summary>
        public int RowsCount
        {
            // Three charts give five rows.
            get { return ChartDataList.Count + 2; }
        }

        /// <summary>
        /// Number of charts in a panel depend on how the dictionary is set up
        /// if count of items is an odd number, the last chart spans over two columns
        /// if count of items is an even number, all charts are one column wide
        /// </summary>
        public bool IsOddNumberOfCharts
        {
            get
            {
                // An odd count such as 5 gives true, so the last chart spans two columns.
                return (ChartDataList.Count % 2 == 0) ? false : true;
            }
        }

        public int ColumnsCount
        {
            // Exactly one chart uses one column; every other count, including zero, uses two.
            get { return (ChartDataList.Count == 1) ? 1 : 2; }
        }

        public string ServerStatus
        {
            get
            {
                return m_serverStatus;
            }
            set
            {
                m_serverStatus = value;


                // The comparison ignores case because InitializeServerStatus stores the
                // upper-cased enum name, so "AVAILABLE" matches Available. Any other text, such as
                // the initial NA, changes neither visibility nor configuration but is still
                // announced. Each match reloads the four server configuration values through the
                // hub.
                if ((m_serverStatus.Equals(ServerAvailability.Available.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (m_isDatabaseStatusVisible == Visibility.Collapsed)
                    {
                        // This still passes through the IsDatabaseStatusVisible guard, so a
                        // machine-level panel stays collapsed.
                        IsDatabaseStatusVisible = Visibility.Visible;
                    }
                    InitializeServerConfigurations();
                }
                else if (m_serverStatus.Equals(ServerAvailability.Unavailable.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (m_isDatabaseStatusVisible == Visibility.Visible)
                    {
                        IsDatabaseStatusVisible = Visibility.Collapsed;
                    }
                    InitializeServerConfigurations();
                }
                RaisePropertyChanged(() => ServerStatus);
            }
        }

        public string ServerStatusImage
        {
            get
            {
                return m_serverStatusImage;
            }
            set
            {
                m_serverStatusImage = value;
                RaisePropertyChanged(() => ServerStatusImage);
            }
        }

        public string DatabaseStatus
        {
            get
            {
                return m_databaseStatus;
            }
            set
            {
                m_databaseStatus = value;
                RaisePropertyChanged(() => DatabaseStatus);
            }
        }

        public Visibility IsDatabaseStatusVisible
        {
            get
            {
                return m_isDatabaseStatusVisible;
            }
            set
            {
                // Any requested value other than Collapsed is dropped unless both conditions hold;
                // the change is announced either way.
                if (m_isDatabasePerformance && (m_selectedDatabase != null))
                {
                    m_isDatabaseStatusVisible = value;
                }
                else
                {
                    m_isDatabaseStatusVisible = Visibility.Collapsed;
                }
                
                RaisePropertyChanged(() => IsDatabaseStatusVisible);
            }
        }

        public string SystemMemory
        {
            get { return m_systemMemory; }
            set { m_systemMemory = value; }
        }

        public string MaxServerMemory
        {
            get
            {
                if (m_systemMemory == null || m_maxServerMemory == null)
                {
                    return GuiStrings.NA;
                }

                //Max server memory should never be more of system memory
                double serverMemory = Convert.ToDouble(m_maxServerMemory);
                double systemMemory = Convert.ToDouble(m_systemMemory);

                if ((serverMemory > systemMemory))
                {
                    serverMemory = systemMemory;
                }

                double  serMemMb = serverMemory / 1024;

                if (serMemMb < 1)
                {
                    return Math.Round(serverMemory, 2) + " MB";
                }

                return Math.Round(serMemMb, 2) + " GB";
            }
            set
            {
                m_maxServerMemory = value;
                RaisePropertyChanged(() => MaxServerMemory);
            }
        }

        public string MinServerMemory
        {
            get
            {
                if (m_minServerMemory == null)
                {
                    return GuiStrings.NA;
                }
                // Shown as received with " MB" appended; no parsing or capping is done.
                return m_minServerMemory + " MB";
            }
            set
            {

                m_minServerMemory = value;
                RaisePropertyChanged(() => MinServerMemory);
            }
        }

        public string NetworkPacketSize
        {
            get
            {
                if (m_networkPacketSize == null)
                {
                    return GuiStrings.NA;
                }

                // Multiplies the received byte count, for example 4096 times 0.000976563, which is
                // about 4.000002, rounded to "4 KB".
                return Math.Round(Convert.ToDouble(m_networkPacketSize) * 0.000976563, 2) + " KB";
            }
            set
            {
                m_networkPacketSize = value;
                RaisePropertyChanged(() => NetworkPacketSize);
            }
        }

        public string HighAlertsCountString
        {
            get
            {
                return m_highAlertsCountString;
            }
            set
            {
                m_highAlertsCountString = value;
                RaisePropertyChanged(() => HighAlertsCountString);
            }
        }

        public string MediumAlertsCountString
        {
            get
            {
                return m_mediumAlertsCountString;
            }
            set
            {
                m_mediumAlertsCountString = value;
                RaisePropertyChanged(() => MediumAlertsCountString);
            }
        }

        public string LowAlertsCountString
        {
            get
            {
                return m_lowAlertsCountString;
            }
            set
            {
                m_lowAlertsCountString = value;
                RaisePropertyChanged(() => LowAlertsCountString);
            }
        }

        public double ChartWidth
        {
            get
            {
                // Reads recompute from the layout options every time and ignore m_chartWidth. The
                // setter only stores the value and raises the notification so bindings read the
                // computed width again.
                return CalculateChartWidth();
            }
            set
            {
                m_chartWidth = value;
                RaisePropertyChanged(() => ChartWidth);
            }
        }

        public double ChartHeight
        {
            get
            {
                // Like ChartWidth, the stored m_chartHeight is never returned.
                return CalculateChartHeight();
            }
            set
            {
                m_chartHeight = value;
                RaisePropertyChanged(() => ChartHeight);
            }
        }

        public List<MonitorDevices> MachineDevices
        {
            get
            {
                return m_machineDevices;
            }
            set
            {
                m_machineDevices = value;
                RaisePropertyChanged(() => MachineDevices);
            }
        }

        public DateTimeOffset SelectedDayToShow
        {
            get
            {
                return m_selectedDayToShow;
            }

            set
            {
                // Only the date, hour and minute are compared. A move from 10:15:05 to 10:15:40 on
                // the same day sends nothing.
                if ((m_selectedDayToShow.Date  != value.Date) ||
                    (m_selectedDayToShow.Hour != value.Hour) ||
                    (m_selectedDayToShow.Minute != value.Minute))
                {
                    // The new time travels as its ToString text under the "ChangeChartDate" token,
                    // so receivers must parse it back.
                    m_selectedDayToShow = value;

                    //"Send message to HistoricalControlViewModel to reload chart data"
                    MessengerInstance.Send(new NotificationMessage(m_selectedDayToShow.ToString()), "ChangeChartDate");
                }
            }
        }

        /// <summary>
        /// Set by the chart toolbar before SelectedValue: the interval was changed, and the newest
        /// data was already on screen
        /// </summary>
        public bool IsIntervalChanged { get; set; }
        public bool CurrentDataAlreadyShown { get; set; }

        /// <summary>
        /// Reloads the charts from this date; after an interval change they reload even for the
        /// same minute, and charts that showed the newest data keep following it
        /// </summary>
        public DateTimeOffset SelectedValue
        {
            set
            {
                // Setting the field to MinValue guarantees the comparison in SelectedDayToShow
                // differs, so the same minute reloads once. The flag is then cleared, so only this
                // one assignment is forced.
                if (IsIntervalChanged)
                {
                    m_selectedDayToShow = DateTimeOffset.MinValue;
                    IsIntervalChanged = false;
                }
                SelectedDayToShow = value;
                // Only children that are ChartViewModel instances are flagged; OfType skips any
                // other child types. The flag is then cleared until the toolbar sets it again.
                if (CurrentDataAlreadyShown && ChildViewModelsDictionary != null)
                {
                    foreach (var chart in ChildViewModelsDictionary.Values.OfType<ChartViewModel>())
                    {
                        chart.IsCurrentDataShown = true;
                    }
                    CurrentDataAlreadyShown = false;
                }
            }
        }

        /// <summary>
        /// A custom tab that lists databases
        /// </summary>
        public bool IsCustomViewWithDatabases
        {
            get { return SelectedTabType == MainControlTabType.Custom && DatabaseList != null; }
        }

        /// <summary>
        /// Applies the interval picked in the chart toolbar to the time span the charts load
        /// </summary>
        public void SetGroupingInterval()
        {
            // Copies the general option into the layout option on the shared ApplicationOptions
            // instance, affecting every reader of that layout value.
            ApplicationOptions.Instance.LayoutOptions.ChartValuesLoadedInMinutes = ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes;
        }

        public DateTimeOffset CalendarMinimumValue
        {
            get
            {
                return m_calendarMinimumValue;
            }
            set
            {
                m_calendarMinimumValue = value;
                RaisePropertyChanged(() => CalendarMinimumValue);
            }
        }

        public Visibility LeftArrowsVisibility
        {
            get
            {
                return m_leftArrowsVisibility;
            }
            set
            {
                m_leftArrowsVisibility = value;
                RaisePropertyChanged(() => LeftArrowsVisibility);
            }
        }

        public Visibility RightArrowsVisibility
        {
            get
            {
                return m_rightArrowsVisibility;
            }
            set
            {
                m_rightArrowsVisibility = value;
                RaisePropertyChanged(() => RightArrowsVisibility);
            }
        }
        #endregion

        #region Methods

        public void InitializeCalendarMinimumValue()
        {
            try
            {
                DateTimeOffset firstMeasuredValue;
                // Result blocks the calling thread until the hub answers. Any failure, including a
                // null proxy, reaches the log as an AggregateException message, and the minimum
                // stays at the construction time.
                firstMeasuredValue = m_measuredValueHubProxy.Invoke<DateTimeOffset>("GetFirstMeasuredDateForServer", Server.Id).Result;
                CalendarMinimumValue = firstMeasuredValue;
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing calendar minimum value {0}", ex.Message);
            }
        }

        private void InitializeDevices()
        {
            try
            {
                // This blocks on the hub. A failed call or a null proxy is logged, and the panel
                // is built without machine devices.
                var devicesMachine = m_measurementConfigHubProxy.Invoke<IEnumerable<MonitorDevices>>("GetDevicesMachine", Server.MachineId).Result;

                // Devices are appended to the existing list, which is not cleared first; disabled
                // devices are skipped.
                if (devicesMachine != null)
                {
                    foreach (MonitorDevices machineDevice in devicesMachine)
                    {
                        if (machineDevice.Enabled)
                        {
                            MachineDevices.Add(machineDevice);
                        }
                    }

                    // Raised once after the loop, since the List itself sends no change
                    // notifications.
                    RaisePropertyChanged(() => MachineDevices);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving machine devices: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Creates and initializes all needed child view models and adds them to ObservableDictionary from MonitorViewModel
        /// </summary>
        private void InitializeChildViewModels()
        {
            try
            {
                // Each ChartViewModelData becomes one child with one data source config per
                // measurement GUID. An exception for any chart ends the loop, keeping only the
                // children already added.
                foreach (var data in ChartDataList)
                {
                    var configsList = new List<ChartDataSourceConfig>();

                    foreach (var measurementGuid in data.MeasurementGuids)
                    {
                        // Database panels tie every measurement to the selected database, so a
                        // database panel with an empty list, where SelectedDatabase is null,
                        // throws here.
                        if (IsDatabasePerformance)
                        {
                            configsList.Add(
                               new ChartDataSourceConfig(
                                    Server.Id,
                                    SelectedDatabase.Id,
                                    measurementGuid
                           ));
                        }
                        else if (data.HasMultipleInstances)
                        {
                            // The network bytes-total measurement takes the network adapters, and
                            // every other multi-instance measurement takes the logical disks.
                            MonitorDeviceType deviceType = (measurementGuid == MeasurementGuid.PcNetworkInterfaceBytesTotalPerSec) ? MonitorDeviceType.NetworkAdapter : MonitorDeviceType.LogicalDisk;

                            configsList.Add(
                               new ChartDataSourceConfig(
                                    Server.Id,
                                    Guid.Empty,
                                    measurementGuid,
                                    MachineDevices.Where(o => o.DeviceType == deviceType).ToList()
                           ));
                        }
                        else
                        {
                            configsList.Add(
                               new ChartDataSourceConfig(
                                    Server.Id,
                                    Guid.Empty,
                                    measurementGuid
                           ));
                        }
                    }

                    // The DictionaryKey links this child to its ChartViewModelData, and
                    // UpdateChildViewModels and Cleanup look it up by that key.
                    AddChildViewModelToDictionary(
                        data.DictionaryKey,
                        ChildViewModelType.ChartViewModel,
                        data.ChartTitle,
                        configsList.ToArray()
                    );
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        public void UpdateChildViewModels()
        {
            // Replaces each existing chart child with a new ChartViewModel whose configs all carry
            // the selected database id. Keys not yet in the dictionary are skipped, and no device
            // lists are passed. The same dictionary reference is assigned back to the property at
            // the end.
            var cvmDictionary = ChildViewModelsDictionary;

            foreach (var item in ChartDataList)
            {
                if (cvmDictionary != null && cvmDictionary.ContainsKey(item.DictionaryKey))
                {
                    // Sized from the GUID count, so a chart with three measurements gets three
                    // configs in the same order.
                    var newConfig = new ChartDataSourceConfig[item.MeasurementGuids.Count()];

                    for (int i = 0; i < item.MeasurementGuids.Count(); i++)
                    {
                        newConfig[i] = new ChartDataSourceConfig(
                            Server.Id,
                            SelectedDatabase.Id,
                            item.MeasurementGuids[i]);
                    }
                    cvmDictionary[item.DictionaryKey] = new ChartViewModel(item.ChartTitle, newConfig);
                }
            }
            ChildViewModelsDictionary = cvmDictionary;
        }

        /// <summary>
        /// Sets the server availability label
        /// </summary>
        /// <param name="measuredValues"></param>
        private async void InitializeServerStatus(List<MonitorMeasuredValue> measuredValues = null)
        {
            // Called once without values from the constructor and again with every pushed batch. A
            // null availability leaves the label and image unchanged; exceptions from the awaited
            // call are logged here.
            try
            {
                // Get server availability details

                    var newServerAvailability = await ViewModelLocator.Main.UpdateServerStatus(measuredValues, Server);
                    if (newServerAvailability != null)
                    {
                        // Upper-casing is why the ServerStatus setter and UpdateServerStatusImage
                        // compare without regard to case.
                        ServerStatus = newServerAvailability.ToString().ToUpper();
                        UpdateServerStatusImage();
                    }
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving server availability details: {0}", ex.Message);
            }
        }

        private void UpdateServerStatusImage()
        {
            // Only the available and unavailable states set an image; any other status keeps the
            // previous image.
            if (m_serverStatus == null)
            {
                return;
            }
            else if (m_serverStatus.Equals(ServerAvailability.Available.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerStatusImage = "../Images/Servers/Arrow_Up_Green.png";
            }
            else if (m_serverStatus.Equals(ServerAvailability.Unavailable.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerStatusImage = "../Images/Servers/Arrow_Down_Red.png";
            }
        }
        /// <summary>
        /// Sets the database availability label
        /// </summary>
        private async void InitializeDatabaseStatus(List<MonitorMeasuredValue> measuredValues = null)
        {
            try
            {
                // Nothing happens on machine-level panels or before a database is selected.
                if (m_isDatabasePerformance && (m_selectedDatabase != null))
                {
                    // Holds every DatabaseStatus member, used below to turn the measured number
                    // into a member name.
                    var allDatabaseStatuses = Enum.GetValues(typeof(DatabaseStatus)).Cast<DatabaseStatus>();

                    // A disabled server or one reported unavailable hides the database label
                    // without looking up a status.
                    if (!m_server.Enabled || m_serverStatus.Equals(ServerAvailability.Unavailable.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsDatabaseStatusVisible = Visibility.Collapsed;
                    }
                    else
                    {

                        if (measuredValues == null)
                        {
                            // Without a pushed batch, the latest status comes from the hub. The
                            // numeric value is cast to int and matched to the enum member with
                            // that number. A number matching no member gives the enum's default
                            // value, and its ToString is shown.
                            var value = await m_measuredValueHubProxy.Invoke<MeasuredValue>("GetMeasuredValueForServerDatabaseAndMeasurement",
                                Server.Id,
                                m_selectedDatabase.Id,
                                MeasurementGuid.DbDatabaseStatus);

                            if (value != null)
                            {
                                DatabaseStatus =
                                    allDatabaseStatuses.SingleOrDefault(i => (int)i == (int)value.Value
                                    ).ToString().ToUpper();
                            }
                        }
                        else
                        {
                            // From a pushed batch, only status values for this server and the
                            // selected database count.
                            var values = measuredValues.Where(v => v.MeasurementId == MeasurementGuid.DbDatabaseStatus 
                                && v.ServerId == Server.Id 
                                && v.DatabaseId == SelectedDatabase.Id).Select(v => v.Value);

                            if ((values != null) && (values.Count()) != 0)
                            {
                                // With several matches, the last one in batch order wins.
                                var value = values.Last();
                                DatabaseStatus = allDatabaseStatuses.SingleOrDefault(i => (int)i == (int)value.Value).ToString().ToUpper();
                            }
                        }

                    }

                }
                
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving database status details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sets the Server Memory, Network Packet Size labels
        /// </summary>
        public async void InitializeServerConfigurations()
        {
            try
            {
                // The four awaits run one after another, and a failure stops the rest while
                // earlier values stay. SystemMemory raises no notification itself, but assigning
                // MaxServerMemory afterwards makes bindings read the capped value that depends on
                // both.
                SystemMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SystemMemory);
                MaxServerMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlMaximumServerMemory);
                MinServerMemory = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlMinimumServerMemory);
                NetworkPacketSize = await m_serverHubProxy.Invoke<string>("GetServerDetails", Server.Id, MeasurementGuid.SqlNetworkPackageSize);
            }
            catch (Exception ex)
            {
                Logger.Error("Error retrieving server configuration details: {0}", ex.Message);
            }
        }

        public void InitializeAlerts()
        {
            // Sums the counters of every alert view for this server held by the main view model;
            // two entries with 2 and 3 high alerts show "5".
            IEnumerable<MonitorAlertView> serverAlerts = ViewModelLocator.Main.Alerts.Where(o => o.ServerId == Server.Id);

            int highCount = 0, mediumCount = 0, lowCount = 0;

            foreach (MonitorAlertView alert in serverAlerts)
            {   //Increment alert counts with details from alert messages list
                highCount += alert.HighAlerts;
                mediumCount += alert.MediumAlerts;
                lowCount += alert.LowAlerts;

            }

            //Set counters
            HighAlertsCountString = highCount.ToString();
            MediumAlertsCountString = mediumCount.ToString();
            LowAlertsCountString = lowCount.ToString();
        }

        public double CalculateChartWidth()
        {
            // A ChartSize of 0 keeps the main view model's initial width; otherwise the size is
            // added, so 400 plus 50 gives 450.
            if (ApplicationOptions.Instance.LayoutOptions.ChartSize == 0)
            {
                return ViewModelLocator.Main.InitialWidth;
            }

            return (ViewModelLocator.Main.InitialWidth + ApplicationOptions.Instance.LayoutOptions.ChartSize);
        }

        public double CalculateChartHeight()
        {
            if (ApplicationOptions.Instance.LayoutOptions.ChartSize == 0)
            {
                // NaN is the WPF value for automatic height, so charts size themselves when no
                // chart size is set.
                return double.NaN;

            }

            // An initial height of 300 with a ChartSize of 50 gives 350.
            return (ViewModelLocator.Main.InitialHeight + ApplicationOptions.Instance.LayoutOptions.ChartSize);

        }

        private RelayCommand m_cmdFilterCharts;
        /// <summary>
        /// Gets the CmdFilter.
        /// Filter the chart data on date / time specified
        /// </summary>
        public RelayCommand CmdFilter
        {
            get
            {
                // Created on first access and reused after that.
                if (m_cmdFilterCharts == null)
                {
                    // Sends the main view model's selected filter on the default messenger under
                    // the "FilterChartData" token, not through MessengerInstance like the date
                    // change.
                    m_cmdFilterCharts = new RelayCommand(
                        () =>
                        {
                            // Tells the chart view models (ChartViewModel) to reload their data for the range
                            Messenger.Default.Send(new NotificationMessage(ViewModelLocator.Main.SelectedFilter), "FilterChartData");
                        });
                }
                return m_cmdFilterCharts;
            }
        }

        /// <summary>
        /// Initializes all Signalr hub objects and connection for every instance of a Server Details view model
        /// </summary>
        public void InitializeSignalrHubs()
        {
            try
            {
                // This exception and the next are caught below, leaving the connection and every
                // proxy null.
                if (Server == null)
                {
                    throw new Exception(GuiStrings.MissingServerObjectForWhoseMessagesToSubscribe);
                }

                m_hubConnection = GetNewHubConnection();

                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }

                // The SignalR client requires proxies to be created and handlers registered before
                // Start.
                m_serverHubProxy = m_hubConnection.CreateHubProxy("ServerHub");
                m_measuredValueHubProxy = m_hubConnection.CreateHubProxy("MeasuredValueHub");
                m_measurementHubProxy = m_hubConnection.CreateHubProxy("MeasurementHub");
                m_measurementConfigHubProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");
                m_alertHubProxy = m_hubConnection.CreateHubProxy("AlertHub");

                // Each push arrives as compressed bytes. After decompression, the chart children
                // process the batch first, and then the server and database labels are refreshed
                // from the same batch.
                m_measuredValueHubProxy.On("newMeasuredValues", (byte[] res) =>
                {
                    // Deserialize the bytes back into object
                    List<MonitorMeasuredValue> newMeasuredValues = res.DeserializeCompress<List<MonitorMeasuredValue>>();
   
                    ProcessNewMeasuredValuesForChildDictionary(newMeasuredValues);

                    InitializeServerStatus(newMeasuredValues);
                    InitializeDatabaseStatus(newMeasuredValues);

                });

                // The payload is ignored; counts are rebuilt from the main view model's alert
                // list.
                m_alertHubProxy.On("newAlerts", (byte[] res) =>
                {
                    // When a new alert comes, recalculate all alerts count
                    InitializeAlerts();
                });

                //Increase default  connection limit
                ServicePointManager.DefaultConnectionLimit = 30;

                // Blocks until connected; a failed start surfaces as an AggregateException in the
                // catch below.
                m_hubConnection.Start().Wait();

                // The server object is passed to JoinGroup. The call is not awaited, so a failure
                // there is not logged by this method.
                m_measuredValueHubProxy.Invoke("JoinGroup", Server);
                
            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to initialize communication hubs inside the SystemDiskViewModel: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Cleans any references to the VM
        /// Also, for performance optimization this could be called
        /// when disposing of the view to clean all resources and memory allocations
        /// </summary>
        public override void Cleanup()
        {
            // Messenger registrations are removed first, and the connection is stopped before the
            // children are cleaned, so pushed values stop arriving. Children are cleaned only for
            // keys present in the dictionary, and base cleanup runs last.
            MessengerInstance.Unregister(this);

            if ( m_hubConnection != null)
            {
                m_hubConnection.Stop();
            }
            
            foreach (var dataList in ChartDataList)
            {
                if (ChildViewModelsDictionary.ContainsKey(dataList.DictionaryKey))
                {
                    ChildViewModelsDictionary[dataList.DictionaryKey].Cleanup();
                }
            }

            base.Cleanup();
        }

        #endregion
    }
}
