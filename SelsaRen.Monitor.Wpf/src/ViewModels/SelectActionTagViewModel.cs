/*
 * Collects sample values for the tags that an alert action or custom metric command uses, then
 * passes them to the parent view model for a test run. UsedTags has one flag per AlertActionTag
 * name, and that flag decides which inputs are shown. The load commands fill the pick lists on
 * demand, from the client communication service or from MainViewModel. CanExecuteCmdOK checks only
 * the inputs that are shown. OK packs every value into a positional string array, hands it to the
 * parent's test method, and only then closes the dialog through base.OK.
 */
namespace SelsaRen.Monitor.Wpf.ViewModels
{
    #region Usings

    using System;
	using System.Linq;
	using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.ComponentModel.DataAnnotations;
	using SelsaRen.Common.Logging;
    using Helpers;
    using Crd.Api;
	using Crd.Api.PocoObjects;
	using Properties;
	using Shared;
	using Shared.DotNet;
    using SelsaRen.Monitor.Communication;
	using GalaSoft.MvvmLight.Command;
    using Telerik.Windows.Data;
    using Shared.Crd;
    using CustomMetric;
    #endregion

    public class SelectActionTagViewModel : DialogViewModelBase
    {
        #region Properties

        #region PublicProperties

        /// <summary>
        /// OK checks the runtime type of this object. Only AlertActionProfileViewModel and
        /// CustomMetricViewModel receive test values; for any other parent the dialog just closes.
        /// </summary>
        public MonitorViewModelBase ParentViewModel { get; set; }

        /// <summary>
        /// The visibility flags are computed from this dictionary, so the setter raises a change
        /// for all seven of them. Changing entries of the same dictionary in place raises nothing,
        /// so a new dictionary must be assigned. It must contain every key the flags read, or the
        /// getters throw KeyNotFoundException.
        /// </summary>
        public Dictionary<string, bool> UsedTags
        {
            get { return m_usedTags; }
            set
            {
                m_usedTags = value;
                RaisePropertyChanged(() => IsMachineVisible);
                RaisePropertyChanged(() => IsServerVisible);
                RaisePropertyChanged(() => IsDatabaseVisible);
                RaisePropertyChanged(() => IsAlertSeverityVisible);
                RaisePropertyChanged(() => IsAlertTimeVisible);
                RaisePropertyChanged(() => IsAlertValueVisible);
                RaisePropertyChanged(() => IsMetricVisible);
            }
        }

        [Required(ErrorMessageResourceName = "MachineNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public MonitorMachine SelectedMachine
        {
            get { return m_selectedMachine; }
            set
            {
                m_selectedMachine = value;
                RaisePropertyChanged(() => SelectedMachine);
            }
        }

        public ObservableCollection<MonitorMachine> Machines
        {
            get { return m_machines; }
            set
            {
                m_machines = value;
                RaisePropertyChanged(() => Machines);
            }
        }

        [Required(ErrorMessageResourceName = "ServerNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        [InstanceNameValidation]
        public MonitorServer SelectedServer
        {
            get { return m_selectedServer; }
            set
            {
                m_selectedServer = value;
                RaisePropertyChanged(() => SelectedServer);
            }
        }

        public ObservableCollection<MonitorServer> MonitoredServers
        {
            get { return m_monitoredServers; }
            set
            {
                m_monitoredServers = value;
                RaisePropertyChanged(() => MonitoredServers);
            }
        }

        [Required(ErrorMessageResourceName = "DatabaseNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public MonitorDatabase SelectedDatabase
        {
            get { return m_selectedDatabase; }
            set
            {
                m_selectedDatabase = value;
                RaisePropertyChanged(() => SelectedDatabase);
            }
        }

        public ObservableCollection<MonitorDatabase> Databases
        {
            get { return m_databases; }
            set
            {
                m_databases = value;
                RaisePropertyChanged(() => Databases);
            }
        }

        [Required(ErrorMessageResourceName = "AlertSeverityIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public EnumMemberViewModel SelectedAlertSeverity
        {
            get { return m_selectedAlertSeverity; }
            set
            {
                m_selectedAlertSeverity = value;
                RaisePropertyChanged(() => SelectedAlertSeverity);
            }
        }

        public IEnumerable<EnumMemberViewModel> AlertSeverities
        {
            get { return m_alertSeverities; }
            set
            {
                m_alertSeverities = value;
                RaisePropertyChanged(() => AlertSeverities);
            }
        }

        [Required(ErrorMessageResourceName = "AlertTimeIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public DateTimeOffset AlertTime
        {
            get { return m_alertTime; }
            set
            {
                m_alertTime = value;
                RaisePropertyChanged(() => AlertTime);
            }
        }

        [Required(ErrorMessageResourceName = "AlertValueIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public double? AlertValue
        {
            get { return m_alertValue; }
            set
            {
                m_alertValue = value;
                RaisePropertyChanged(() => AlertValue);
            }
        }

        [Required(ErrorMessageResourceName = "MetricIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public MonitorMeasurement SelectedMetric
        {
            get { return m_selectedMetric; }
            set
            {
                m_selectedMetric = value;
                RaisePropertyChanged(() => SelectedMetric);
            }
        }

        public ObservableCollection<MonitorMeasurement> Metrics
        {
            get { return m_metrics; }
            set
            {
                m_metrics = value;
                RaisePropertyChanged(() => Metrics);
            }
        }

        /// <summary>
        /// The machine picker is shown only when MachineName is used and no server-bound tag is.
        /// When a server-bound tag is used, the server picker is shown instead, and OK takes the
        /// machine from the selected server. Example: with MachineName and DatabaseName used, this
        /// is false, while IsServerVisible and IsDatabaseVisible are true.
        /// </summary>
        public bool IsMachineVisible
        {
            get { return m_usedTags[AlertActionTag.MachineName.ToString()] && 
                        !m_usedTags[AlertActionTag.InstanceName.ToString()] && 
                        !m_usedTags[AlertActionTag.InstanceFullName.ToString()] &&
                        !m_usedTags[AlertActionTag.UserName.ToString()] && 
                        !m_usedTags[AlertActionTag.Password.ToString()] && 
                        !m_usedTags[AlertActionTag.DatabaseName.ToString()]; }
        }

        /// <summary>
        /// Any instance, credential or database tag needs a server. DatabaseName is included
        /// because databases are loaded for the selected server.
        /// </summary>
        public bool IsServerVisible
        {
            get { return m_usedTags[AlertActionTag.InstanceName.ToString()] || 
                        m_usedTags[AlertActionTag.InstanceFullName.ToString()] ||
                        m_usedTags[AlertActionTag.UserName.ToString()] || 
                        m_usedTags[AlertActionTag.Password.ToString()] || 
                        m_usedTags[AlertActionTag.DatabaseName.ToString()]; }
        }

        public bool IsDatabaseVisible
        {
            get { return m_usedTags[AlertActionTag.DatabaseName.ToString()]; }
        }

        public bool IsAlertSeverityVisible
        {
            get { return m_usedTags[AlertActionTag.AlertSeverity.ToString()]; }
        }

        public bool IsAlertTimeVisible
        {
            get { return m_usedTags[AlertActionTag.AlertTime.ToString()]; }
        }

        public bool IsAlertValueVisible
        {
            get { return m_usedTags[AlertActionTag.AlertValue.ToString()]; }
        }

        public bool IsMetricVisible
        {
            get { return m_usedTags[AlertActionTag.Metric.ToString()]; }
        }

        #endregion

        #region Commands

        public RelayCommand CmdLoadMachines
        {
            // The command is built on first access and cached, so every binding gets the same
            // instance.
            get { return m_cmdLoadMachines ?? (m_cmdLoadMachines = new RelayCommand(() =>
            {
                LoadMachines();
            })); }
        }

        public RelayCommand CmdLoadServers
        {
            get { return m_cmdLoadServers ?? (m_cmdLoadServers = new RelayCommand(() =>
            {
                LoadServers();
            })); }
        }

        public RelayCommand CmdLoadDatabases
        {
            get { return m_cmdLoadDatabases ?? (m_cmdLoadDatabases = new RelayCommand(() =>
            {
                LoadDatabases();
            })); }
        }

        public RelayCommand CmdLoadMetrics
        {
            get { return m_cmdLoadMetrics ?? (m_cmdLoadMetrics = new RelayCommand(LoadMetrics)); }
        }

        #endregion

        #region PrivateFields

        private MonitorMachine m_selectedMachine;
        private ObservableCollection<MonitorMachine> m_machines = new ObservableCollection<MonitorMachine>();

        private MonitorServer m_selectedServer;
        private ObservableCollection<MonitorServer> m_monitoredServers = new ObservableCollection<MonitorServer>();

        private MonitorDatabase m_selectedDatabase;
        private ObservableCollection<MonitorDatabase> m_databases = new ObservableCollection<MonitorDatabase>();

        private EnumMemberViewModel m_selectedAlertSeverity;
        /// <summary>
        /// Telerik's EnumDataSource yields one EnumMemberViewModel per AlertSeverity member. OK
        /// sends the Name of the selected one.
        /// </summary>
        private IEnumerable<EnumMemberViewModel> m_alertSeverities = EnumDataSource.FromType<AlertSeverity>();

        /// <summary>
        /// Taken when the view model is constructed, not when the dialog is confirmed.
        /// </summary>
        private DateTimeOffset m_alertTime = DateTimeOffset.Now;

        private double? m_alertValue = 1;

        private MonitorMeasurement m_selectedMetric;
        private ObservableCollection<MonitorMeasurement> m_metrics = new ObservableCollection<MonitorMeasurement>();

        #endregion

        #region Commands
        private RelayCommand m_cmdLoadMachines;
        private RelayCommand m_cmdLoadServers;
        private RelayCommand m_cmdLoadDatabases;
        private RelayCommand m_cmdLoadMetrics;
        #endregion

        /// <summary>
        /// Built from every AlertActionTag name with the value false. Every lookup key therefore
        /// exists, and all inputs start hidden until UsedTags is assigned.
        /// </summary>
        private Dictionary<string, bool> m_usedTags = Enum.GetNames(typeof (AlertActionTag)).ToDictionary(x => x, y => false);
        #endregion

        #region ClassConstructor

        public SelectActionTagViewModel()
        {

        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// No lists are loaded here; the Cmd* commands fill them when the view asks.
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();
            IsDataInitialized = true;
        }

        #endregion

        #region PrivateMethods

        private void LoadMachines()
        {
            try
            {
                // If the call throws, the previous Machines list stays and the error is only
                // logged.
                IEnumerable<MonitorMachine> machines = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllMachines();

                // The whole collection is replaced rather than refilled, so the setter notifies
                // the view. SelectedMachine is left as it was.
                Machines = new ObservableCollection<MonitorMachine>(machines);
            }
            catch (Exception ex)
            {
                Logger.Error("Error appeared when tried to get machines in SelectActionTagViewModel: {0}", ex.Message);
            }
        }

        private void LoadServers()
        {
            try
            {
                // As with machines, a failure only logs and keeps the earlier list.
                IEnumerable<MonitorServer> monitoredServers = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllServers();

                MonitoredServers = new ObservableCollection<MonitorServer>(monitoredServers);
            }
            catch (Exception ex)
            {
                Logger.Error("Error appeared when tried to get all servers in SelectActionTagViewModel: {0}", ex.Message);
            }
        }

        private void LoadDatabases()
        {
            try
            {
                // m_selectedServer is passed exactly as held, including when no server has been
                // chosen yet.
                IEnumerable<MonitorDatabase> databases = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllDatabasesForServer(m_selectedServer);

                Databases = new ObservableCollection<MonitorDatabase>(databases);
            }
            catch (Exception ex)
            {
                // The databases of an earlier server are not left to choose from.
                Databases = new ObservableCollection<MonitorDatabase>();
                SelectedDatabase = null;
                Logger.Error("Error appeared when tried to get databases for selected server in SelectServerViewModel: {0}", ex.Message);
            }
        }

        private void LoadMetrics()
        {
            // Unlike the other loaders there is no try/catch here, so an exception from
            // GetMeasurementsList leaves this method.
            List<MonitorMeasurement> monitorMeasurements = MainViewModel.GetMeasurementsList();

            // The ObservableCollection constructor copies the items, so later changes to the
            // returned list do not show in Metrics.
            Metrics = new ObservableCollection<MonitorMeasurement>(monitorMeasurements);
        }


        /// <summary>
        /// Override the method for CanExecuteCmdOK command validation.
        /// </summary>
        public override bool CanExecuteCmdOK(object obj)
        {
            // Every selectable property carries Required, so HasErrors can be true just because a
            // hidden input is empty. The checks below block OK only for inputs that are visible.
            // Example: if only AlertSeverity is used and a severity is chosen, a null machine does
            // not disable OK. When HasErrors is false, OK is enabled at once.
            if (HasErrors)
            {
                if (IsMachineVisible && m_selectedMachine == null)
                {
                    return false;
                }

                if (IsServerVisible && m_selectedServer == null)
                {
                    return false;
                }

                if (IsDatabaseVisible && m_selectedDatabase == null)
                {
                    return false;
                }

                if (IsAlertSeverityVisible && m_selectedAlertSeverity == null)
                {
                    return false;
                }

                // No check for AlertTime is needed, because a DateTimeOffset can never be null.
                if (IsAlertValueVisible && m_alertValue == null)
                {
                    return false;
                }

                if (IsMetricVisible && m_selectedMetric == null)
                {
                    return false;
                }                
            }

            return true;
        }

        /// <summary>
        /// Override the method for OK command
        /// </summary>
        public override void OK(object obj)
        {
            // The parent's test runs synchronously inside this method. IsBusy covers that whole
            // span and is cleared after the dialog closes.
            IsBusy = true;

            // The machine comes from the selected machine, or else from the selected server. This
            // way the machine slot is filled even when only the server picker was shown. Values
            // are included whether or not their input is visible. The defaults therefore always
            // appear, for example the construction-time AlertTime and the AlertValue 1. The
            // password is decrypted only when the server has one. AlertTime and AlertValue are
            // formatted with ToString under the current culture, and the final slot is always
            // null.
            string[] param = new[] 
            {
                m_selectedMachine != null ? m_selectedMachine.MachineName : m_selectedServer != null ? m_selectedServer.MachineName : null,
                m_selectedServer != null ? m_selectedServer.ServerName : null,
                m_selectedDatabase != null ? m_selectedDatabase.DatabaseName : null,
                m_selectedServer != null ? m_selectedServer.ServerFullName : null,
                m_selectedServer != null ? m_selectedServer.Username : null,
                m_selectedServer != null && m_selectedServer.Password != null ? m_selectedServer.Password.DecryptPassword() : null,
                m_selectedAlertSeverity != null ? m_selectedAlertSeverity.Name : null,
                m_alertTime.ToString(),
                m_alertValue != null ? m_alertValue.ToString() : null,
                m_selectedMetric != null ? m_selectedMetric.Caption : null,
                null
            };

            // The parent receives the values and the server Id, which is null when no server was
            // chosen, and runs its test before this dialog closes.
            if (ParentViewModel is AlertActionProfileViewModel)
            {
                var parentViewModel = ParentViewModel as AlertActionProfileViewModel;
                parentViewModel.TestParamValues = param;
                parentViewModel.TestServerId = m_selectedServer != null ? m_selectedServer.Id : (Guid?)null;
                parentViewModel.TestAlertActionCommandWithTestParameters();
            }
            else if (ParentViewModel is SelsaRen.Monitor.Wpf.ViewModels.CustomMetric.CustomMetricViewModel)
            {
                var parentViewModel = ParentViewModel as SelsaRen.Monitor.Wpf.ViewModels.CustomMetric.CustomMetricViewModel;
                parentViewModel.TestParamValues = param;
                parentViewModel.TestServerId = m_selectedServer != null ? m_selectedServer.Id : (Guid?)null;
                parentViewModel.TestCustomMetric();
            }

            // base.OK is reached whatever the parent's type, so the dialog closes even when no
            // test ran.
            base.OK(obj);

            IsBusy = false;
        }
        #endregion
    }
}
