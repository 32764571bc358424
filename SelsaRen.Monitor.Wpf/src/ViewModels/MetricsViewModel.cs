/*
 * Edits the measurement configs of the item chosen in a config tree. Tri-state checkboxes switch
 * the Enabled and AlertEnabled flags, and a shared period and alert threshold counter can be
 * pushed to many configs at once. A chosen metric can also be shown with its per-device or
 * per-database copies. Most members read m_selectedConfigTreeItem, and the period helpers fall
 * back to Configurations when it is null. ApplyNewConfiguration validates the modified configs and
 * sends them through the MeasurementConfigHub proxy opened in the constructor. Cleanup stops that
 * hub connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Administration;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNet.SignalR.Client;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class MetricsViewModel : MonitorViewModelBase
    {

        #region Ctor

        public MetricsViewModel(ConfigItem selectedConfigItem,
            ThreadSafeObservableCollection<MonitorConfigUI> configurations)
        {
            // The hub is connected before anything else, and the call blocks until it starts.
            // Connection failures are caught and logged inside, so construction still completes.
            InitializeSignalrHubs();
            // The SelectedConfigTreeItem setter runs SetPeriodValue before Configurations is
            // assigned on the next line. With a null item, Period and AlertPeriod are therefore
            // worked out from a null collection and stay null.
            this.SelectedConfigTreeItem = selectedConfigItem;
            this.Configurations = configurations;
        }

        #endregion

        #region Properties

        public ThreadSafeObservableCollection<MonitorConfigUI> Configurations { get; set; }

        public ThreadSafeObservableCollection<MonitorConfigUI> CurrentConfigurationsView
        {
            get
            {
                // Gives null while no tree item is selected, so bindings show nothing.
                return null == m_selectedConfigTreeItem ? null : m_selectedConfigTreeItem.CurrentConfigurationViewable;
            }
        }

        public CollectionView Configs
        {
            get
            {
                return null == m_selectedConfigTreeItem ? null : m_selectedConfigTreeItem.CurrentConfigurationView;
            }
        }

        private IHubProxy m_configProxy;
        private HubConnection m_hubConnection;

        private ConfigItem m_selectedConfigTreeItem;
        public ConfigItem SelectedConfigTreeItem
        {
            get
            {
                return m_selectedConfigTreeItem;
            }
            set
            {
                m_selectedConfigTreeItem = value;
                // Configs, CurrentConfigurationsView and both select-all values are all read from
                // the selected item, so each must be re-raised when it changes.
                RaisePropertyChanged(() => Configs);
                RaisePropertyChanged(() => CurrentConfigurationsView);
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => SelectAllAlertEnabled);
                // Period and AlertPeriod are recomputed to show the common value of the new item's
                // configs, or null when they differ.
                this.SetPeriodValue();
                this.SetAlertPeriodValue();
            }
        }
        #endregion

        #region  Select One or More

        /// <summary>
        /// Tri-state value: true when every config is enabled, false when none is, and null when
        /// they are mixed. For example, two of three enabled gives null.
        /// </summary>
        public bool? SelectAll
        {
            get { return this.IsTypeSelected(); }
            set
            {
                // A null value from a tri-state checkbox is treated as false, so clicking past the
                // mixed state disables everything.
                this.SelectType(null, value.HasValue ? value.Value : false);
            }
        }
        /// <summary>
        /// A null type checks all configs of the selected item, and a type checks only configs of
        /// that type. An empty selection yields true, because All is true on an empty list.
        /// </summary>
        private bool? IsTypeSelected(MeasurementType? type = null)
        {
            if (null == m_selectedConfigTreeItem)
                return false;
            var configs = m_selectedConfigTreeItem.CurrentConfiguration.ToList();

            var filteredConfigs = configs;
            if (type != null)
                filteredConfigs = configs.Where(p => p.Type == type.Value).ToList();

            if (filteredConfigs.All(p => p.Enabled))
                return true;

            if (filteredConfigs.All(p => !p.Enabled))
                return false;

            return null;
        }

        /// <summary>
        /// Same tri-state rule as SelectAll, applied to AlertEnabled; zero configs also read as
        /// true.
        /// </summary>
        public bool? SelectAllAlertEnabled
        {
            get
            {
                if (null == m_selectedConfigTreeItem)
                    return false;
                var configs = m_selectedConfigTreeItem.CurrentConfiguration.ToList();
                if (configs.All(p => p.AlertEnabled))
                    return true;

                if (configs.All(p => !p.AlertEnabled))
                    return false;

                return null;

            }
            set
            {
                if (null == m_selectedConfigTreeItem)
                    return;
                var configs = m_selectedConfigTreeItem.CurrentConfiguration.ToList();
                // Sets the flag on a ToList snapshot in parallel. The getter is refreshed
                // afterwards when MetricsViewModel_ConfigItemChanged reports an "AlertEnabled"
                // change.
                Parallel.ForEach(configs,
                    child =>
                    {
                        child.AlertEnabled = value.HasValue ? value.Value : false;
                    });
            }
        }

        /// <summary>
        /// Null means the configs have different periods; otherwise the value must be at least 1 to
        /// pass validation.
        /// </summary>
        [Range(1, long.MaxValue)]
        public long? Period
        {
            get { return m_period; }
            set
            {
                m_period = value;
                RaisePropertyChanged(() => Period);
            }
        }

        /// <summary>
        /// Shows the common AlertThresholdCounter of the configs, or null when they differ.
        /// </summary>
        [Range(1, long.MaxValue)]
        public long? AlertPeriod
        {
            get { return m_alertPeriod; }
            set
            {
                m_alertPeriod = value;
                RaisePropertyChanged(() => AlertPeriod);
            }
        }

        private long? m_period;
        private long? m_alertPeriod;

        private RelayCommand<object[]> m_cmdSelectMetricType;
        public RelayCommand<object[]> CmdSelectMetricType
        {
            get
            {
                return m_cmdSelectMetricType ?? (m_cmdSelectMetricType = new RelayCommand<object[]>(param =>
                {
                    // param[0] must be a MeasurementType name or number, since Enum.Parse throws
                    // otherwise. param[1] is converted to the bool to apply.
                    MeasurementType? type = Enum.Parse(typeof(MeasurementType), param[0].ToString()) as MeasurementType?;
                    {
                        bool bSelect = Convert.ToBoolean(param[1]);
                        this.SelectType(type, bSelect);
                    }
                }));
            }
        }

        /// <summary>
        /// Periods 60, 60, 60 give 60, while 60, 30 give null. An empty collection also gives null,
        /// because no first config exists. A null collection leaves m_period unchanged, and the
        /// change is raised in every case.
        /// </summary>
        private void SetPeriodValue()
        {
            var isChildrenInSync = false;
            var configs = m_selectedConfigTreeItem == null ? Configurations : m_selectedConfigTreeItem.CurrentConfiguration;
            if (configs != null)
            {
                var firstConfig = configs.FirstOrDefault();
                if (firstConfig != null)
                    isChildrenInSync = configs.Skip(1).All(config => config.Period == firstConfig.Period);

                if (isChildrenInSync)
                    m_period = firstConfig.Period;
                else
                    m_period = null;
            }

            RaisePropertyChanged(() => Period);
        }

        /// <summary>
        /// Same as SetPeriodValue, but compares AlertThresholdCounter. For example, counters 3 and
        /// 3 give 3, while 3 and 5 give null.
        /// </summary>
        private void SetAlertPeriodValue()
        {
            var isChildrenInSync = false;
            var configs = m_selectedConfigTreeItem == null ? Configurations : m_selectedConfigTreeItem.CurrentConfiguration;
            if (configs != null)
            {
                var firstConfig = configs.FirstOrDefault();
                if (firstConfig != null)
                    isChildrenInSync = configs.Skip(1).All(config => config.AlertThresholdCounter == firstConfig.AlertThresholdCounter);

                if (isChildrenInSync)
                    m_alertPeriod = firstConfig.AlertThresholdCounter;
                else
                    m_alertPeriod = null;
            }

            RaisePropertyChanged(() => AlertPeriod);
        }

        private RelayCommand m_cmdChangeAllPeriods;
        public RelayCommand CmdChangeAllPeriods
        {
            get
            {
                return m_cmdChangeAllPeriods ?? (m_cmdChangeAllPeriods = new RelayCommand(ChangeAllPeriods));
            }
        }

        /// <summary>
        /// Does nothing while Period is null (mixed). Otherwise it writes the value only to configs
        /// whose period differs, so configs that already match are not touched.
        /// </summary>
        private void ChangeAllPeriods()
        {
            if (m_period.HasValue)
            {
                var configs = m_selectedConfigTreeItem == null ?
                    Configurations.Where(config => config.Period != m_period || m_period == null) :
                    m_selectedConfigTreeItem.CurrentConfiguration.Where(config => config.Period != m_period || m_period == null);
                foreach (MonitorConfigUI config in configs)
                {
                    // The cast is fine because m_period.HasValue was checked above.
                    config.Period = (long)m_period;
                }
            }
        }

        private RelayCommand m_cmdChangeAllAlertPeriods;
        public RelayCommand CmdChangeAllAlertPeriods
        {
            get
            {
                return m_cmdChangeAllAlertPeriods ?? (m_cmdChangeAllAlertPeriods = new RelayCommand(ChangeAllAlertPeriods));
            }
        }

        /// <summary>
        /// Applies AlertPeriod only to configs whose IsNotWholeNumber is true and whose counter
        /// differs. The long is cast to int on assignment.
        /// </summary>
        private void ChangeAllAlertPeriods()
        {
            if (m_alertPeriod.HasValue)
            {
                var configs = m_selectedConfigTreeItem == null ?
                    Configurations.Where(config => config.AlertThresholdCounter != m_alertPeriod && config.IsNotWholeNumber) :
                    m_selectedConfigTreeItem.CurrentConfiguration.Where(config => config.AlertThresholdCounter != m_alertPeriod && config.IsNotWholeNumber);
                foreach (MonitorConfigUI config in configs)
                {
                    config.AlertThresholdCounter = (int)m_alertPeriod;
                }
            }
        }

        /// <summary>
        /// A null type affects every config of the selected item. Enabled is set in parallel on a
        /// snapshot list, and nothing happens without a selected item.
        /// </summary>
        private void SelectType(MeasurementType? type, bool value)
        {
            if (null == m_selectedConfigTreeItem)
                return;
            var configs = m_selectedConfigTreeItem.CurrentConfiguration.ToList();

            var filteredConfigs = configs;
            if (type != null)
                filteredConfigs = configs.Where(p => p.Type == type.Value).ToList();

            Parallel.ForEach(filteredConfigs,
                child =>
                {
                    child.Enabled = value;
                });
        }

        /// <summary>
        /// Maps a changed config property to the aggregate values that depend on it. "Enabled"
        /// refreshes SelectAll and the view, "AlertEnabled" refreshes SelectAllAlertEnabled, and
        /// other names are ignored.
        /// </summary>
        public void MetricsViewModel_ConfigItemChanged(string propertyName, MonitorConfigUI config, ConfigItem parent)
        {
            if (propertyName == "Enabled")
            {
                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => CurrentConfigurationsView);
            }
            else if (propertyName == "AlertEnabled")
            {
                RaisePropertyChanged(() => SelectAllAlertEnabled);
            }
        }
        #endregion

        #region Save configuration

        public void ApplyNewConfiguration()
        {
            IsBusy = true;
            // Lazy query: it is enumerated again both for validation and for building configList
            // below.
            var changedConfigsInColl = Configurations.Where(p => p.Modified);

            var alertErrorExists = false;
            var errorsString = GuiStrings.ChangesCouldNotBeAppliedDueToTheFollowingErrors;
            // Sorting by caption, group, machine, server and database keeps the error text in a
            // stable, readable order.
            var checkConfigs = changedConfigsInColl.OrderBy(c => c.Caption).ThenBy(c => c.GroupName)
                .ThenBy(c => c.MachineName).ThenBy(c => c.ServerName).ThenBy(c => c.DatabaseName);
            foreach (var config in checkConfigs)
            {
                // HasValidAlertConfiguration appends its messages to errorsString through the ref
                // argument. Every config is checked, so all errors are collected before stopping.
                if (!config.HasValidAlertConfiguration(ref errorsString))
                {
                    alertErrorExists = true;
                }
            }

            // With any invalid alert setting nothing is sent, the collected errors are shown, and
            // the busy flag is cleared.
            if (alertErrorExists)
            {
                errorsString = errorsString + "\n" + GuiStrings.PleaseCorrectTheSettingsAndTryAgain;
                ViewModelLocator.Main.DisplayNotificationBar(Controls.NotificationType.ConfirmError, errorsString);
                IsBusy = false;
                return;
            }

            // Copies only the fields the service needs into plain MonitorMeasurementConfig objects
            // for the hub call.
            var configList = changedConfigsInColl.Select(p => new MonitorMeasurementConfig
            {
                Id = p.Id,
                GroupId = p.GroupId,
                MachineId = p.MachineId,
                ServerId = p.ServerId,
                DatabaseId = p.DatabaseId,
                MeasurementId = p.MeasurementId,
                AlertOperator = p.AlertOperator,
                AlertThresholdCounter = p.AlertThresholdCounter,
                Period = p.Period,
                AlertEnabled = p.AlertEnabled,
                AlertThresholdValueLow = p.AlertThresholdValueLow,
                AlertThresholdValueMedium = p.AlertThresholdValueMedium,
                AlertThresholdValueHigh = p.AlertThresholdValueHigh,
                Enabled = p.Enabled
            }).ToList();
            // Device and database configs edited in DeviceOrDatabaseMetricDialog go along.
            configList.AddRange(DeviceOrDatabaseConfigurations.Where(p => p.Modified).Select(p => p.Config));

            // UpdateConfig runs on the worker and its Result is awaited there. The second delegate
            // handles the HubActionResult afterwards.
            ExtendedAsyncWorkerHelper.CallAsyncUI(arg => UpdateConfig(configList).Result,
                (arg) =>
                {
                    // A failed update keeps the changes in the screen and says why.
                    if (arg.ResultCode != HubActionResultCode.Success)
                    {
                        ViewModelLocator.Main.DisplayNotificationBar(Controls.NotificationType.ConfirmError,
                            GuiStrings.ChangesCouldNotBeAppliedDueToTheFollowingErrors + "\n " + arg.Result);
                        IsBusy = false;
                        return;
                    }
                    (ViewModelLocator.Main.ChildViewModel as ManageServersViewModel).RefreshConfiguration();
                    IsBusy = false;
                });
            // The changes bar is hidden as soon as the update is dispatched, before the result
            // arrives.
            ViewModelLocator.Main.NotifyIfChangesAreMade(false);

        }

        /// <summary>
        /// Never throws. A failed hub call is logged and returned as UnknownError carrying the
        /// exception message, which the caller shows to the user.
        /// </summary>
        async Task<HubActionResult> UpdateConfig(List<MonitorMeasurementConfig> configs)
        {
            HubActionResult result = null;
            try
            {
                // InvokeLarge sends the whole list in one "UpdateConfiguration" hub call.
                await m_configProxy.InvokeLarge("UpdateConfiguration", configs);
                result = new HubActionResult(HubActionResultCode.Success, null);
            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to update configuration.", ex.Message);
                result = new HubActionResult(HubActionResultCode.UnknownError, ex.Message);
            }

            return result;
        }

        #endregion

        #region Device and database metric configs (DeviceOrDatabaseMetricDialog)

        /// <summary>
        /// Email profiles stored on the service, offered to the device and database metric configs
        /// </summary>
        public ThreadSafeObservableCollection<MonitorEmailProfile> EmailProfiles
        {
            // Each read makes a fresh service call and builds a new collection, so repeated
            // bindings query the service again.
            get { return new ThreadSafeObservableCollection<MonitorEmailProfile>(ClientCommunication.Instance.Invoke.GetAllEmailProfiles()); }
        }

        /// <summary>
        /// Alert action profiles stored on the service, offered to the device and database metric configs
        /// </summary>
        public ThreadSafeObservableCollection<MonitorAlertActionProfile> ActionProfiles
        {
            get { return new ThreadSafeObservableCollection<MonitorAlertActionProfile>(ClientCommunication.Instance.Invoke.GetAllActionProfiles()); }
        }

        /// <summary>
        /// The server metric config (template) whose device or database configs
        /// DeviceOrDatabaseMetricDialog edits, and those configs; set when a metric is chosen.
        /// </summary>
        public MonitorMeasurmentConfigUI MonitorConfigUI { get; set; }

        /// <summary>
        /// The metric chosen in the list: it becomes MonitorConfigUI, and the other configs of its
        /// measurement (its devices and databases) DeviceOrDatabaseConfigurations.
        /// </summary>
        public MonitorConfigUI SelectedMetric
        {
            get { return m_selectedMetric; }
            set
            {
                m_selectedMetric = value;
                if (value == null)
                    return;
                // All objects are fetched once per selection, so each wrapped config can find its
                // source object by SourceId. SingleOrDefault throws if two objects share an Id and
                // gives null if none matches.
                var objects = ClientCommunication.Instance.Invoke.GetAllObjects().ToList();
                Func<MonitorMeasurementConfig, MonitorMeasurmentConfigUI> wrap = config => new MonitorMeasurmentConfigUI(config,
                    MainViewModel.GetMeasurementById(config.MeasurementId), null, null, objects.SingleOrDefault(o => o.Id == config.SourceId));
                // The chosen config itself becomes the template shown as MonitorConfigUI.
                MonitorConfigUI = wrap(value);
                // Collects configs of the same measurement but a different source, each wrapped
                // the same way as the template.
                DeviceOrDatabaseConfigurations = new ThreadSafeObservableCollection<MonitorMeasurmentConfigUI>(
                    Configurations.Where(c => c.MeasurementId == value.MeasurementId && c.SourceId != value.SourceId).Select(wrap));
            }
        }
        private MonitorConfigUI m_selectedMetric;

        public ThreadSafeObservableCollection<MonitorMeasurmentConfigUI> DeviceOrDatabaseConfigurations { get; set; } = new ThreadSafeObservableCollection<MonitorMeasurmentConfigUI>();

        /// <summary>
        /// Marks every config that differs from the template (null: the config with the Config flag)
        /// as overridden, and the template when any does; returns the template's mark.
        /// </summary>
        public bool IsDeviceOrDatabaseConfigOverriden(IEnumerable<MonitorMeasurmentConfigUI> configs, MonitorMeasurmentConfigUI template)
        {
            // Null entries are dropped. Without a template, the first config whose inner Config
            // flag is true is used, and if none exists nothing is marked and false is returned.
            var list = configs.Where(c => c != null).ToList();
            template = template ?? list.FirstOrDefault(c => c.Config.Config);
            if (template == null)
                return false;

            foreach (var c in list.Where(c => c != template))
            {
                // A config counts as overridden when any listed setting differs from the template.
                // For example, if the template Period is 60 and a device has 30, that device is
                // marked.
                c.IsItemOverridden = c.Enabled != template.Enabled || c.Period != template.Period ||
                    c.AlertEnabled != template.AlertEnabled || c.AlertThresholdCounter != template.AlertThresholdCounter ||
                    c.AlertThresholdValueLow != template.AlertThresholdValueLow || c.AlertThresholdValueMedium != template.AlertThresholdValueMedium ||
                    c.AlertThresholdValueHigh != template.AlertThresholdValueHigh || c.AlertUsingBaselines != template.AlertUsingBaselines ||
                    c.EmailProfileId != template.EmailProfileId || c.ActionProfileId != template.ActionProfileId;
            }
            // The template is marked whenever any other config is overridden. It is recomputed on
            // every call, so clearing all differences clears the template's mark too.
            template.IsItemOverridden = list.Any(c => c != template && c.IsItemOverridden);
            return template.IsItemOverridden;
        }

        /// <summary>
        /// Shows the "changes made" bar while there are unsaved changes without errors, hides it otherwise.
        /// </summary>
        public void DisplayOrHideNotificationBar()
        {
            // Changes in either the main configs or the device and database configs count. The bar
            // appears only when something is modified and nothing has errors.
            var modified = (Configurations != null && Configurations.Any(p => p.Modified)) || DeviceOrDatabaseConfigurations.Any(p => p.Modified);
            var hasErrors = (Configurations != null && Configurations.Any(p => p.HasErrors)) || DeviceOrDatabaseConfigurations.Any(p => p.HasErrors);
            ViewModelLocator.Main.NotifyIfChangesAreMade(modified && !hasErrors);
        }
        #endregion

        #region Initialization / Cleanup

        private void InitializeSignalrHubs()
        {
            try
            {
                // A null connection is turned into an exception, so it is logged by the same catch
                // as other failures.
                m_hubConnection = GetNewHubConnection();
                if (m_hubConnection == null)
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                m_configProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");
                // Process-wide setting that allows up to 30 concurrent HTTP connections per
                // endpoint, shared by every connection the process makes.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;
                // Wait blocks the constructing thread until the connection has started or failed.
                m_hubConnection.Start().Wait();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Logger.Error("Problem when trying to initialize communication hubs inside the ManageServersViewModel.", ex.Message);
            }
        }

        public override void Cleanup()
        {
            // Stop is called only when a connection was created, so Cleanup also works after a
            // failed initialization.
            if(m_hubConnection != null)
                m_hubConnection.Stop();
            base.Cleanup();
        }
        #endregion
    }
}
