/*
 * Backs a WPF form that lists, creates, edits and deletes the maintenance periods of one server
 * through a SignalR hub named MaintenancePeriodHub. The constructor opens the hub connection
 * synchronously, starts loading the server's periods into MaintenancePeriods without waiting for
 * them, and prepares an empty MaintenancePeriodData for the form. Reading
 * SelectedMaintenancePeriod copies the chosen hub object into a fresh MaintenancePeriodData that
 * the form edits. Saving copies that data into a new hub object and sends it as an add or an
 * update, depending on whether it carries an Id. Which fields are copied in either direction
 * depends on the schedule type and, for recurring periods, on the frequency type.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Administration;
using SelsaRen.Monitor.Wpf.ViewModels.Options.MaintenancePeriod.Data;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Use MaintenancePeriodViewModel to show data
    /// </summary>
    public class MaintenancePeriodViewModel : MonitorViewModelBase
    {
        #region Members

        /// <summary>
        /// SignalR hub proxy objects
        /// </summary>
        IHubProxy m_maintenancePeriodProxy;
        IHubProxy m_serverProxy;
        /// <summary>
        /// Owned by this view model: started in InitializeSignalrHubs and stopped in Cleanup; both
        /// proxies above are created on it.
        /// </summary>
        private HubConnection m_hubConnection;

        /// <summary>
        /// Identifier of the Server
        /// </summary>
        private Guid m_serverId;

        /// <summary>
        /// Custom observable collection used for maintenance periods
        /// </summary>
        private ThreadSafeObservableCollection<Crd.Api.PocoObjects.MonitorMaintenancePeriod> m_maintenancePeriods;

        /// <summary>
        /// Selected item from maintenance period list
        /// </summary>
        private Crd.Api.PocoObjects.MonitorMaintenancePeriod m_selectedMaintenancePeriod;

        /// <summary>
        /// Instance of MaintenancePeriodData which holds maintenance period item data
        /// </summary>
        private MaintenancePeriodData m_selectedMaintenancePeriodData;

        /// <summary>
        /// True if item is selected
        /// </summary>
        private bool m_isSelected;

        /// <summary>
        /// Command used to create new maintenance period item
        /// </summary>
        private RelayCommand m_cmdCreateNewMaintenancePeriod;

        /// <summary>
        /// Command used to delete maintenance period item
        /// </summary>
        private RelayCommand m_cmdDeleteMaintenancePeriod;

        /// <summary>
        /// Command used to save maintenance period item
        /// </summary>
        private RelayCommand m_cmdSaveMaintenancePeriod;

        #endregion

        /// <summary>
        /// Initializes MaintenancePeriodViewModel
        /// </summary>
        /// <param name="serverConfig">Server configuration item</param>
        public MaintenancePeriodViewModel(ConfigItem serverConfig)
        {
            // With a null config the server id stays Guid.Empty, and that value is what gets sent
            // to the hub for loading and for new periods.
            if (serverConfig != null)
            {
                m_serverId = serverConfig.Id;
            }

            // Must run before InitializeMaintenancePeriods, which invokes the proxy this call
            // creates.
            InitializeSignalrHubs();
            // Async void, so the constructor continues as soon as the hub call is in flight and
            // the list fills in later.
            InitializeMaintenancePeriods();

            //prepare instance before save
            if (m_selectedMaintenancePeriod == null)
            {
                // Nothing has been selected yet at this point, so the form always starts with a
                // blank data object bound to this server.
                CreateNewMaintenancePeriod();
            }
        }

        #region Properties

        /// <summary>
        /// List of maintenance periods for currently selected SQL Server server
        /// </summary>
        public ThreadSafeObservableCollection<Crd.Api.PocoObjects.MonitorMaintenancePeriod> MaintenancePeriods
        {
            get
            {
                return m_maintenancePeriods;
            }

            set
            {
                m_maintenancePeriods = value;
                RaisePropertyChanged(() => MaintenancePeriods);
            }
        }

        /// <summary>
        /// Returns SelectedMaintenancePeriod
        /// </summary>
        public Crd.Api.PocoObjects.MonitorMaintenancePeriod SelectedMaintenancePeriod
        {
            get
            {
                if (m_selectedMaintenancePeriod != null)
                {
                    // Each read with a selection replaces the edit data with a new copy of the
                    // selected item, which also subscribes the change handler on that new copy.
                    SelectedMaintenancePeriodData = PopulateMaintenancePeriodData();
                }

                return m_selectedMaintenancePeriod;
            }
            
            set
            {
                m_selectedMaintenancePeriod = value;
                // IsSelected mirrors whether a period is chosen, e.g. null gives false and any
                // period gives true.
                if (m_selectedMaintenancePeriod == null)
                {
                    IsSelected = false;
                }
                else
                {
                    IsSelected = true;
                }
                RaisePropertyChanged(() => SelectedMaintenancePeriod);
            }
        }

        /// <summary>
        /// Instance of MaintenancePeriodData which holds maintenance period item data
        /// </summary>
        public MaintenancePeriodData SelectedMaintenancePeriodData
        {
            get
            {
                return m_selectedMaintenancePeriodData;
            }

            set
            {
                // The value is dereferenced right after, so it must not be null.
                m_selectedMaintenancePeriodData = value;

                //Subscribe to the maintenance period data MaintenancePeriodDataChanged event
                m_selectedMaintenancePeriodData.MaintenancePeriodDataChanged += new MaintenancePeriodData.MaintenancePeriodDataChangedDelegate(maintenancePeriodData_MaintenancePeriodDataChanged);
                // The name flag depends on the data object, so it is re-raised whenever the object
                // is swapped.
                RaisePropertyChanged(() => IsMaintenanceNameEntered);
                RaisePropertyChanged(() => SelectedMaintenancePeriodData);
            }
        }

        /// <summary>
        /// True if item is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }

            set
            {
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// True if the maintenance name text box is entered
        /// </summary>
        public bool IsMaintenanceNameEntered
        {
            get
            {
                // False when there is no data object or when the name is null, empty or only
                // whitespace, e.g. "  " gives false.
                if (m_selectedMaintenancePeriodData == null || string.IsNullOrWhiteSpace(m_selectedMaintenancePeriodData.MaintenancePeriodName))
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Intializes the maintenance period list
        /// </summary>
        private async void InitializeMaintenancePeriods()
        {
            try
            {
                // A new empty collection replaces the old one before the hub call, so the bound
                // list is empty until the results arrive.
                MaintenancePeriods = new ThreadSafeObservableCollection<Crd.Api.PocoObjects.MonitorMaintenancePeriod>();

                // Asks the hub for every period of m_serverId; a failure here or a null result
                // lands in the catch below and is only logged.
                var result = await m_maintenancePeriodProxy.Invoke<IEnumerable<Crd.Api.PocoObjects.MonitorMaintenancePeriod>>("GetAllMaintenancePeriodsForServer", m_serverId);

                foreach (Crd.Api.PocoObjects.MonitorMaintenancePeriod maintenancePeriod in result)
                {
                    MaintenancePeriods.Add(maintenancePeriod);
                }
            }
            catch (Exception ex)
            {
                // Load errors are logged but not shown to the user, unlike the errors from save
                // and delete.
                Logger.Error("Error when trying to initialize maintenance period list: {0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Prepare new instance of maintenance period data
        /// </summary>
        private void CreateNewMaintenancePeriod()
        {
            // An empty Id marks this data as new, so SaveMaintenancePeriod will send it as an add.
            SelectedMaintenancePeriodData = new MaintenancePeriodData()
            {
                ServerId = m_serverId
            };
        }

        /// <summary>
        /// Deletes selected maintenance period
        /// </summary>
        private async void DeleteMaintenancePeriod()
        {
            try
            {
                // Reads the Id of the selected period; with no selection this throws, and the
                // exception is logged and shown by the catch below.
                var result = await m_maintenancePeriodProxy.Invoke<HubActionResult>("DeleteMaintenancePeriod", m_selectedMaintenancePeriod.Id);

                if (result.ResultCode == HubActionResultCode.Ok)
                {
                    // On success only the local copy is removed from the list and the form is
                    // reset to a blank period; the list is not reloaded from the hub.
                    MaintenancePeriods.Remove(m_selectedMaintenancePeriod);
                    CreateNewMaintenancePeriod();
                }
                else
                {
                    // A non-Ok result leaves the list and the form unchanged and shows the hub's
                    // result text.
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to delete maintenance period: {0}", ex.Message);
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
        }

        /// <summary>
        /// Change maintenance period data of currently selected maintenance period
        /// </summary>
        private async void SaveMaintenancePeriod()
        {
            try
            {
                // Validation shows its own message box, so a failed check simply returns.
                if (!ValidateMaintenancePeriodData())
                {
                    return;
                }

                Crd.Api.PocoObjects.MonitorMaintenancePeriod maintenancePeriod;
                HubActionResult result;
                // Guid.Empty means the data came from CreateNewMaintenancePeriod; data built from
                // a selected item carries that item's Id.
                if (m_selectedMaintenancePeriodData.Id == Guid.Empty)
                {
                    maintenancePeriod = PopulateMaintenancePeriod();
                    // New ids are generated on the client before the add is sent.
                    maintenancePeriod.Id = Guid.NewGuid();
                    result = await m_maintenancePeriodProxy.Invoke<HubActionResult>("AddMaintenancePeriod", maintenancePeriod);
                }
                else
                {
                    maintenancePeriod = PopulateMaintenancePeriod();
                    // Keeps the existing id so the hub updates that record instead of creating
                    // another one.
                    maintenancePeriod.Id = m_selectedMaintenancePeriodData.Id;
                    result = await m_maintenancePeriodProxy.Invoke<HubActionResult>("UpdateMaintenancePeriod", maintenancePeriod);
                }

                if (result.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    // The reload is not awaited, so the selection below is set before the
                    // refreshed list arrives.
                    InitializeMaintenancePeriods();
                    // The selection is the locally built object rather than an element of the
                    // reloaded list; setting it also sets IsSelected to true.
                    SelectedMaintenancePeriod = maintenancePeriod;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to save maintenance period: {0}", ex.Message);
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
        }

        /// <summary>
        /// Checks for error conditions of maintenance period data
        /// </summary>
        /// <returns>True if there isn't any error in maintenance period data</returns>
        private bool ValidateMaintenancePeriodData()
        {
            // For weekly schedules at least one day must be chosen. DaysOfWeek.None (no day) is
            // the value that gives WeekDayNotSelectedError.
            if (m_selectedMaintenancePeriodData.ScheduleType == ScheduleType.Recurring &&
                    m_selectedMaintenancePeriodData.FrequencyType == FrequencyType.Weekdays &&
                        m_selectedMaintenancePeriodData.WeekDays == DaysOfWeek.None)
            {
               // For example, a recurring period with frequency Weekdays and no day ticked is
               // rejected here before anything is sent.
               CustomMessageBox.Show(SelsaRen.Monitor.Wpf.Properties.GuiStrings.WeekDayNotSelectedError, 
                   PredefinedDialogLayout.Error, 
                   App.MainWindow);
               return false;
            }

            // Single runs are checked on full date and time, recurring ones on time of day only;
            // equal start and end pass because a zero difference is not below zero, while a
            // recurring start of 22:00 with an end of 06:00 gives a negative difference and is
            // rejected.
            if ((m_selectedMaintenancePeriodData.ScheduleType == ScheduleType.SingleRun &&
                    m_selectedMaintenancePeriodData.StartDateTime > m_selectedMaintenancePeriodData.EndDateTime) ||
                      (m_selectedMaintenancePeriodData.ScheduleType == ScheduleType.Recurring &&
                          (m_selectedMaintenancePeriodData.EndTime - m_selectedMaintenancePeriodData.StartTime).TotalMilliseconds < 0))
            {
                CustomMessageBox.Show(SelsaRen.Monitor.Wpf.Properties.GuiStrings.StartingAndEndingDateTimeError, 
                    PredefinedDialogLayout.Error, 
                    App.MainWindow);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Prepares a maintenance period item for communication with the hub
        /// </summary>
        private Crd.Api.PocoObjects.MonitorMaintenancePeriod PopulateMaintenancePeriod()
        {
           // Id is not set here; the caller assigns a new or existing id depending on whether it
           // is adding or updating.
           Crd.Api.PocoObjects.MonitorMaintenancePeriod maintenancePeriod = new Crd.Api.PocoObjects.MonitorMaintenancePeriod
           {
               MaintenancePeriodName = m_selectedMaintenancePeriodData.MaintenancePeriodName,
               Enabled = m_selectedMaintenancePeriodData.Enabled,
               ScheduleType = m_selectedMaintenancePeriodData.ScheduleType,
               Description = m_selectedMaintenancePeriodData.Description,
               ServerId = m_selectedMaintenancePeriodData.ServerId
           };

            // Only the fields that belong to the chosen schedule type are copied, and the rest
            // keep their default values.
            if (maintenancePeriod.ScheduleType == ScheduleType.SingleRun)
            {
                maintenancePeriod.StartDateTime = m_selectedMaintenancePeriodData.StartDateTime;
                maintenancePeriod.EndDateTime = m_selectedMaintenancePeriodData.EndDateTime;                
            }
            else
            {
                maintenancePeriod.FrequencyType = m_selectedMaintenancePeriodData.FrequencyType;

                // Daily copies the interval, Weekdays copies the interval and days, and every
                // other frequency type copies only the day of month.
                if (maintenancePeriod.FrequencyType == FrequencyType.Daily)
                {
                    maintenancePeriod.FrequencyInterval = m_selectedMaintenancePeriodData.FrequencyInterval;
                }
                else if (maintenancePeriod.FrequencyType == FrequencyType.Weekdays)
                {
                    maintenancePeriod.FrequencyInterval = m_selectedMaintenancePeriodData.FrequencyInterval;
                    maintenancePeriod.WeekDays = m_selectedMaintenancePeriodData.WeekDays;
                }
                else
                {
                    maintenancePeriod.DayOfMonth = m_selectedMaintenancePeriodData.DayOfMonth;
                }
                maintenancePeriod.StartTime = m_selectedMaintenancePeriodData.StartTime;
                maintenancePeriod.EndTime = m_selectedMaintenancePeriodData.EndTime;
                // Every save of a recurring period stamps the current time as its start date,
                // whereas PopulateMaintenancePeriodData copies the stored start date back.
                maintenancePeriod.StartDate = DateTimeOffset.Now;
            }

            return maintenancePeriod;
        }

        /// <summary>
        /// Prepares a maintenance period data from selected maintenance period item
        /// </summary>
        private MaintenancePeriodData PopulateMaintenancePeriodData()
        {
            // Copies the Id so that a later save takes the update path; ServerId comes from this
            // view model rather than from the item.
            MaintenancePeriodData maintenancePeriod = new MaintenancePeriodData()
            {
                Id = m_selectedMaintenancePeriod.Id,
                MaintenancePeriodName = m_selectedMaintenancePeriod.MaintenancePeriodName,
                Enabled = m_selectedMaintenancePeriod.Enabled,
                ScheduleType = m_selectedMaintenancePeriod.ScheduleType,
                Description = m_selectedMaintenancePeriod.Description,
                ServerId =m_serverId
            };

            // Mirrors PopulateMaintenancePeriod field for field, so any field added to one copy
            // also needs adding to the other.
            if (maintenancePeriod.ScheduleType == ScheduleType.SingleRun)
            {
                maintenancePeriod.StartDateTime = m_selectedMaintenancePeriod.StartDateTime;
                maintenancePeriod.EndDateTime = m_selectedMaintenancePeriod.EndDateTime;
            }
            else
            {
                maintenancePeriod.FrequencyType = m_selectedMaintenancePeriod.FrequencyType;

                if (maintenancePeriod.FrequencyType == FrequencyType.Daily)
                {
                    maintenancePeriod.FrequencyInterval = m_selectedMaintenancePeriod.FrequencyInterval;
                }
                else if (maintenancePeriod.FrequencyType == FrequencyType.Weekdays)
                {
                    maintenancePeriod.FrequencyInterval = m_selectedMaintenancePeriod.FrequencyInterval;
                    maintenancePeriod.WeekDays = m_selectedMaintenancePeriod.WeekDays;
                }
                else
                {
                    maintenancePeriod.DayOfMonth =m_selectedMaintenancePeriod.DayOfMonth;
                }
                maintenancePeriod.StartTime = m_selectedMaintenancePeriod.StartTime;
                maintenancePeriod.EndTime = m_selectedMaintenancePeriod.EndTime;
                maintenancePeriod.StartDate = m_selectedMaintenancePeriod.StartDate;
                
            }
            return maintenancePeriod;
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// Handles changes in maintenance period data.
        /// </summary>
        private void maintenancePeriodData_MaintenancePeriodDataChanged()
        {
            // Runs whenever the edited data reports a change, so bindings to the name flag
            // re-evaluate as the user types.
            RaisePropertyChanged(() => IsMaintenanceNameEntered);
        }

        /// <summary>
        /// Creates new maintenance period item 
        /// </summary>
        public RelayCommand CmdCreateNewMaintenancePeriod
        {
            get
            {
                // Each command is created on first read and then cached, so bindings always get
                // the same instance.
                return m_cmdCreateNewMaintenancePeriod ??
                    (m_cmdCreateNewMaintenancePeriod = new RelayCommand(() =>
                    {
                        // Prepares a blank data object first; clearing the selection afterwards
                        // sets IsSelected to false without replacing that data, because the getter
                        // only copies when a period is selected.
                        CreateNewMaintenancePeriod();
                        //reset selected maintenance period
                        SelectedMaintenancePeriod = null;
                    }));
            }
        }

        /// <summary>
        /// Deletes selected maintenance period item
        /// </summary>
        public RelayCommand CmdDeleteMaintenancePeriod
        {
            get
            {
                return m_cmdDeleteMaintenancePeriod ??
                    (m_cmdDeleteMaintenancePeriod = new RelayCommand(() =>
                    {
                        // Async void: the command returns at once, and errors are handled inside
                        // DeleteMaintenancePeriod.
                        DeleteMaintenancePeriod();
                    }));
            }
        }

        /// <summary>
        /// Changes maintenance period data
        /// </summary>
        public RelayCommand CmdSaveMaintenancePeriod
        {
            get
            {
                return m_cmdSaveMaintenancePeriod ??
                    (m_cmdSaveMaintenancePeriod = new RelayCommand(() =>
                    {
                        //saves selected maintenance period
                        SaveMaintenancePeriod();
                    }));
            }
        }

        #endregion

        #region Initialize Hubs
        /// <summary>
        /// Initializes the SignalR hubs
        /// </summary>
        private void InitializeSignalrHubs()
        {
            try
            {
                // A null connection is turned into an exception so that it is logged by the same
                // catch as a connection failure.
                m_hubConnection = GetNewHubConnection();

                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }

                // Both proxies are created before Start, which the SignalR client requires for hub
                // proxies.
                m_maintenancePeriodProxy = m_hubConnection.CreateHubProxy("MaintenancePeriodHub");
                m_serverProxy = m_hubConnection.CreateHubProxy("ServerHub");

                // Process-wide setting that raises the number of concurrent HTTP connections per
                // endpoint, which affects all HTTP traffic in the application.
                ServicePointManager.DefaultConnectionLimit = 30;
                // Blocks the constructor until the connection has started; a failure surfaces as
                // an AggregateException that is caught and logged, and the proxies stay assigned,
                // so later hub calls fail into their own catch blocks.
                m_hubConnection.Start().Wait();
            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to initialize communication hubs inside the MaintenancePeriodViewModel: {0}", ex.Message);
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Cleans up object when disposing
        /// </summary>
        public override void Cleanup()
        {
            if (m_hubConnection != null)
            {
                // Stops the connection only if it was created, then lets the base class do its own
                // cleanup.
                m_hubConnection.Stop();
            }

            base.Cleanup();
        }

        #endregion
    }
}
