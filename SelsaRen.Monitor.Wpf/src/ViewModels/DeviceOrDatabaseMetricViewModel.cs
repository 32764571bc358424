/*
 * Backs a dialog that edits one measurement across every device or database under a server at
 * once. On construction it borrows the configurations, email profiles, action profiles and
 * selected measurement from the metrics view model, listens to each matching config, and snapshots
 * those configs for a later cancel. Bulk setters and commands push one value onto every matching
 * config, and tri-state getters summarise them as true, false or mixed (null). OK hands the edited
 * collection back to the metrics view model; Cancel first swaps modified configs for their
 * snapshots and then hands the collection back; Cleanup drops the listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Data;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using GalaSoft.MvvmLight.Command;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Every aggregate here is recomputed through CurrentConfiguration, which filters the shared
    /// Configurations collection by the selected measurement and its source each time it is read.
    /// </summary>
    public class DeviceOrDatabaseMetricViewModel : DialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// One delegate instance is kept so that Cleanup can unsubscribe exactly the handler the
        /// constructor attached.
        /// </summary>
        private PropertyChangedEventHandler m_handler;

        private MonitorMeasurmentConfigUI m_measurementConfigUi;

        private ThreadSafeObservableCollection<MonitorEmailProfile> m_emailProfiles;

        private ThreadSafeObservableCollection<MonitorAlertActionProfile> m_actionProfiles;

        /// <summary>
        /// Holds the period shared by all matching configs, or null when they differ or none match;
        /// the other three nullable fields follow the same rule.
        /// </summary>
        private long? m_period;
        private long? m_alertPeriod;
        private Guid? m_emailProfileId;
        private Guid? m_actionProfileId;

        private RelayCommand m_cmdChangeAllPeriods;
        private RelayCommand m_cmdChangeAllAlertPeriods;
        #endregion

        /// <summary>
        /// Assumes the main child view model is a ManageServersViewModel whose child is a
        /// MetricsViewModel; otherwise the member access on the cast result throws a
        /// NullReferenceException.
        /// </summary>
        public DeviceOrDatabaseMetricViewModel()
        {
            IsBusy = true;

            var metricsViewModel = (ViewModelLocator.Main.ChildViewModel as ManageServersViewModel)
                                          .ManageServersChildViewModel as MetricsViewModel;

            m_handler = (obj, prop) =>
            {
                Modify(prop.PropertyName, obj as MonitorMeasurmentConfigUI);
            };

            // Configurations must be assigned before MeasurementConfigUi, because that setter
            // reads CurrentConfiguration, and CurrentConfiguration yields an empty collection
            // while Configurations is null.
            Configurations = metricsViewModel.DeviceOrDatabaseConfigurations;
            
            EmailProfiles = metricsViewModel.EmailProfiles;
            ActionProfiles = metricsViewModel.ActionProfiles;

            MeasurementConfigUi = metricsViewModel.MonitorConfigUI;

            // Subscribes to the configs that match now; Cleanup unsubscribes by running the same
            // filter again.
            foreach (MonitorMeasurmentConfigUI currentConfig in CurrentConfiguration)
            {
                currentConfig.OnMetricChanged += m_handler;
            }

            // The snapshot is taken after the profiles and selection are in place, so it covers
            // exactly the configs this dialog can change.
            SavePreviousConfiguration();

            IsBusy = false;
        }

        public override void InitializeData()
        {
            base.InitializeData();
            IsDataInitialized = true;
        }

        #region Properties

        public MonitorMeasurmentConfigUI MeasurementConfigUi
        {
            get { return m_measurementConfigUi; }
            // Setting the selected measurement raises change notifications for the list view and
            // the tri-state checkboxes, and recomputes the four shared-value fields from the newly
            // matched configs.
            set
            {
                m_measurementConfigUi = value;

                RaisePropertyChanged(() => Configs);

                RaisePropertyChanged(() => SelectAll);
                RaisePropertyChanged(() => SelectAllAlertEnabled);
                RaisePropertyChanged(() => SelectAllAlertUsingBaselines);

                SetPeriodValue();

                SetAlertPeriodValue();

                SetEmailProfilesValue();

                SetActionProfilesValue();
            }
        }

        public ThreadSafeObservableCollection<MonitorMeasurmentConfigUI> Configurations { get; set; }

        private List<MonitorMeasurmentConfigUI> m_previousConfigurations { get; set; }

        /// <summary>
        /// Builds a new collection on every read and calls the communication service each time, so
        /// callers that read it more than once in a row make more than one service call.
        /// </summary>
        public ThreadSafeObservableCollection<MonitorMeasurmentConfigUI> CurrentConfiguration
        {
            get
            {
                if (Configurations == null || m_measurementConfigUi == null)
                {
                    return new ThreadSafeObservableCollection<MonitorMeasurmentConfigUI>();
                }

                var deviceIds = new List<Guid>();
                var databaseIds = new List<Guid>();

                // Database measurements take source ids from the databases listed for the server,
                // and device measurements from devices whose ParentId is the server's SourceId;
                // the list that is not filled stays empty, so only one kind of id can match.
                if (IsDatabaseConfig)
                {
                    databaseIds = BaseCommunication<ClientCommunication>.Instance.Invoke
                                                                        .GetAllDatabasesFromMeasurementConfigsForServer(m_measurementConfigUi.Config.SourceId).ToList();
                }
                else
                {
                    deviceIds = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllDevices()
                                                                      .Where(i => i.ParentId == m_measurementConfigUi.Config.SourceId).Select(i => i.Id).ToList();
                }

                // A config is kept only if its Config.Config flag is false, its source is one of
                // the ids found above and its MeasurementId equals the selected one.
                var configs = Configurations.ToList().Where(i => !i.Config.Config
                                                                 && (deviceIds.Contains(i.Config.SourceId) || databaseIds.Contains(i.Config.SourceId))
                                                                 && i.MeasurementId == m_measurementConfigUi.MeasurementId)
                                            .ToList();

                return new ThreadSafeObservableCollection<MonitorMeasurmentConfigUI>(configs);
            }
        }

        public bool IsDatabaseConfig
        {
            get
            {
                // Reads MeasurementConfigUi without a null check, so it may only be called after a
                // measurement has been selected.
                if (MeasurementConfigUi.Type == SelsaRen.Monitor.Shared.Scheduler.MeasurementType.Database)
                {
                    return true;
                }

                return false;
            }
        }

        public CollectionView Configs
        {
            get
            {
                // Each read wraps a freshly built collection, so sorting by SourceName is applied
                // to the view created for that collection.
                var view = (CollectionView)CollectionViewSource.GetDefaultView(CurrentConfiguration);
                view.SortDescriptions.Add(new SortDescription("SourceName", ListSortDirection.Ascending));

                return view;
            }
        }

        public ThreadSafeObservableCollection<MonitorEmailProfile> EmailProfiles
        {
            get { return m_emailProfiles; }
            set
            {
                m_emailProfiles = value;
                RaisePropertyChanged(() => EmailProfiles);
            }
        }

        public ThreadSafeObservableCollection<MonitorAlertActionProfile> ActionProfiles
        {
            get { return m_actionProfiles; }
            set
            {
                m_actionProfiles = value;
                RaisePropertyChanged(() => ActionProfiles);
            }
        }

        public bool? SelectAll
        {
            get { return IsEnabledSelected(); }
            set { SelectEnabled(value ?? false); }
        }
        /// <summary>
        /// Tri-state summary: for Enabled values [true, true] the result is true, for [false,
        /// false] it is false, and for [true, false] it is null. An empty list satisfies the first
        /// All and returns true.
        /// </summary>
        private bool? IsEnabledSelected()
        {
            var list = CurrentConfiguration.ToList();

            if (list.All(p => p.Enabled))
            {
                return true;
            }
            if (list.All(p => !p.Enabled))
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// Follows the same tri-state rule as IsEnabledSelected; the setter writes false to every
        /// config when the value is null.
        /// </summary>
        public bool? SelectAllAlertEnabled
        {
            get
            {
                var list = CurrentConfiguration.ToList();

                if (list.All(p => p.AlertEnabled))
                {
                    return true;
                }
                if (list.All(p => !p.AlertEnabled))
                {
                    return false;
                }

                return null;
            }
            set
            {
                var list = CurrentConfiguration.ToList();

                foreach (var config in list)
                {
                    config.AlertEnabled = value ?? false;
                }
            }
        }

        /// <summary>
        /// Same tri-state and null-to-false handling as SelectAllAlertEnabled, applied to
        /// AlertUsingBaselines.
        /// </summary>
        public bool? SelectAllAlertUsingBaselines
        {
            get
            {
                var list = CurrentConfiguration.ToList();

                if (list.All(p => p.AlertUsingBaselines))
                {
                    return true;
                }
                if (list.All(p => !p.AlertUsingBaselines))
                {
                    return false;
                }

                return null;
            }

            set
            {
                var list = CurrentConfiguration.ToList();

                foreach (var config in list)
                {
                    config.AlertUsingBaselines = value ?? false;
                }
            }
        }

        /// <summary>
        /// Setting this property only stores and announces the value; CmdChangeAllPeriods is what
        /// copies it onto the configs. The Range attribute asks for at least 1.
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
        /// Stored only here and copied onto the configs by CmdChangeAllAlertPeriods.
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

        public Guid? EmailProfileId
        {
            get { return m_emailProfileId; }
            // An empty Guid is ignored, but null is not: setting null when the current value
            // differs clears EmailProfileId on every matching config.
            set
            {
                if (value == Guid.Empty)
                {
                    return;
                }

                if (m_emailProfileId != value)
                {
                    m_emailProfileId = value;
                    ChangeAllEmailProfiles();

                    RaisePropertyChanged(() => EmailProfileId);
                }
            }
        }

        public Guid? ActionProfileId
        {
            get { return m_actionProfileId; }
            // Same rules as EmailProfileId: an empty Guid is ignored, and any other change, null
            // included, is written straight to every matching config.
            set
            {
                if (value == Guid.Empty)
                {
                    return;
                }

                if (m_actionProfileId != value)
                {
                    m_actionProfileId = value;
                    ChangeAllActionProfiles();

                    RaisePropertyChanged(() => ActionProfileId);
                }
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Runs when a watched config raises OnMetricChanged, and refreshes only the summary bound
        /// to the property that changed; other property names are ignored.
        /// </summary>
        private void Modify(string propertyName, MonitorMeasurmentConfigUI config)
        {
            if (ViewModelLocator.Main.ChildViewModel as ManageServersViewModel == null)
            {
                return;
            }

            if (propertyName == "Enabled")
            {
                RaisePropertyChanged(() => SelectAll);
                // Notifies CurrentConfiguration as well, so bindings to it re-read and rebuild the
                // filtered list.
                RaisePropertyChanged(() => CurrentConfiguration);
            }
            else if (propertyName == "AlertEnabled")
            {
                RaisePropertyChanged(() => SelectAllAlertEnabled);
            }
            else if (propertyName == "AlertUsingBaselines")
            {
                RaisePropertyChanged(() => SelectAllAlertUsingBaselines);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Writes the field directly instead of using Period, so nothing is pushed back onto the
        /// configs. For periods [60, 60] the field becomes 60, for [60, 30] it becomes null, and
        /// with no configs firstConfig is null and the field is also null.
        /// </summary>
        private void SetPeriodValue()
        {
            var shared = false;
            var x = CurrentConfiguration;
            // CurrentConfiguration never returns null, so this branch always runs.
            if (null != x)
            {
                var firstConfig = x.FirstOrDefault();
                if (null != firstConfig)
                {
                    shared = x.Skip(1).All(config => config.Period == firstConfig.Period);
                }

                if (shared)
                {
                    m_period = firstConfig.Period;
                }
                else
                {
                    m_period = null;
                }
            }

            RaisePropertyChanged(() => Period);
        }

        /// <summary>
        /// Uses the same shared-or-null rule as SetPeriodValue, applied to AlertThresholdCounter.
        /// </summary>
        private void SetAlertPeriodValue()
        {
            bool shared = false;
            var x = CurrentConfiguration;
            if (null != x)
            {
                var firstConfig = x.FirstOrDefault();
                if (null != firstConfig)
                {
                    shared = x.Skip(1).All(config => config.AlertThresholdCounter == firstConfig.AlertThresholdCounter);
                }

                if (shared)
                {
                    m_alertPeriod = firstConfig.AlertThresholdCounter;
                }
                else
                {
                    m_alertPeriod = null;
                }
            }

            RaisePropertyChanged(() => AlertPeriod);
        }

        /// <summary>
        /// Setting the field directly matters here, because the EmailProfileId setter would run
        /// ChangeAllEmailProfiles and overwrite every config's profile.
        /// </summary>
        private void SetEmailProfilesValue()
        {
            var shared = false;
            var x = CurrentConfiguration;
            if (null != x)
            {
                var firstConfig = x.FirstOrDefault();
                if (null != firstConfig)
                {
                    shared =
                        x.Skip(1).All(config => config.EmailProfileId == firstConfig.EmailProfileId);
                }

                if (shared)
                {
                    m_emailProfileId = firstConfig.EmailProfileId;
                }
                else
                {
                    m_emailProfileId = null;
                }
            }

            RaisePropertyChanged(() => EmailProfileId);
        }

        /// <summary>
        /// Sets the field directly for the same reason as SetEmailProfilesValue, so
        /// ChangeAllActionProfiles does not run.
        /// </summary>
        private void SetActionProfilesValue()
        {
            var shared = false;
            var x = CurrentConfiguration;
            if (null != x)
            {
                var firstConfig = x.FirstOrDefault();
                if (null != firstConfig)
                {
                    shared =
                        x.Skip(1).All(config => config.ActionProfileId == firstConfig.ActionProfileId);
                }

                if (shared)
                {
                    m_actionProfileId = firstConfig.ActionProfileId;
                }
                else
                {
                    m_actionProfileId = null;
                }
            }

            RaisePropertyChanged(() => ActionProfileId);
        }

        /// <summary>
        /// Does nothing when Period is null. Otherwise it updates only configs whose PeriodEnabled
        /// is true and whose period differs, so configs with PeriodEnabled false keep their own
        /// period.
        /// </summary>
        private void ChangeAllPeriods()
        {
            if (m_period != null)
            {
                var configList = CurrentConfiguration.Where(config => config.Period != m_period && config.PeriodEnabled);

                foreach (var config in configList)
                {
                    config.Period = m_period.Value;
                }
            }
        }

        private void ChangeAllAlertPeriods()
        {
            if (m_alertPeriod == null)
            {
                return;
            }

            // Only configs with IsNotWholeNumber set and a different counter are touched.
            // AlertThresholdCounter is an int, so the long value is narrowed by the cast.
            var configList = CurrentConfiguration.Where(config => config.AlertThresholdCounter != m_alertPeriod && config.IsNotWholeNumber);

            foreach (var config in configList)
            {
                config.AlertThresholdCounter = (int)m_alertPeriod.Value;
            }
        }

        /// <summary>
        /// Unlike the period helpers, this has no null guard: a null EmailProfileId is copied onto
        /// every config that differs.
        /// </summary>
        private void ChangeAllEmailProfiles()
        {
            var configList = CurrentConfiguration.Where(config => config.EmailProfileId != m_emailProfileId);

            foreach (var config in configList)
            {
                config.EmailProfileId = m_emailProfileId;
            }
        }

        private void ChangeAllActionProfiles()
        {
            var configList = CurrentConfiguration.Where(config => config.ActionProfileId != m_actionProfileId);

            foreach (var config in configList)
            {
                config.ActionProfileId = m_actionProfileId;
            }
        }

        private void SelectEnabled(bool value)
        {
            var list = CurrentConfiguration.ToList();

            foreach (var config in list)
            {
                config.Enabled = value;
            }
        }

        /// <summary>
        /// Copies each Config field by field into a new MonitorMeasurementConfig, so later edits
        /// made through the dialog do not change the snapshot. Each copy is wrapped with its
        /// measurement and the source object with the same id. If any step throws, the error is
        /// logged and the list is left as far as it got; it stays null if the first service call
        /// failed.
        /// </summary>
        public void SavePreviousConfiguration()
        {
            try
            {
                var objects = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllObjects().ToList();

                m_previousConfigurations = new List<MonitorMeasurmentConfigUI>();
                var list = CurrentConfiguration.ToList();

                foreach (var config in list)
                {
                    var measurement = MainViewModel.GetMeasurementById(config.MeasurementId);

                    var configClone = new MonitorMeasurementConfig
                    {
                        Id = config.Config.Id,
                        SourceId = config.Config.SourceId,
                        MeasurementId = config.Config.MeasurementId,
                        Enabled =  config.Config.Enabled,
                        AlertEnabled = config.Config.AlertEnabled,
                        AlertOperator = config.Config.AlertOperator,
                        AlertUsingBaselines = config.Config.AlertUsingBaselines,
                        AlertThresholdValueLow = config.Config.AlertThresholdValueLow,
                        AlertThresholdValueMedium = config.Config.AlertThresholdValueMedium,
                        AlertThresholdValueHigh = config.Config.AlertThresholdValueHigh,
                        Period = config.Config.Period,
                        AlertThresholdCounter = config.Config.AlertThresholdCounter,
                        EmailProfileId = config.Config.EmailProfileId,
                        AlertActionProfileId = config.Config.AlertActionProfileId,
                        Config = config.Config.Config
                    };

                    // SingleOrDefault throws if two objects share the source id, and the catch
                    // below then stops the snapshot.
                    var clone = new MonitorMeasurmentConfigUI(configClone, measurement, null, null, objects.SingleOrDefault(i => i.Id == configClone.SourceId));

                    m_previousConfigurations.Add(clone);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error saving the current configuration list in DeviceOrDatabaseViewModel: {0}", e.Message);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The selected measurement config is added silently to the fresh filtered collection
        /// before it goes to IsDeviceOrDatabaseConfigOverriden. Because that collection is a copy,
        /// Configurations itself does not gain the entry.
        /// </summary>
        public override void OK(object obj)
        {
            IsBusy = true;

            var metricsViewModel = (ViewModelLocator.Main.ChildViewModel as ManageServersViewModel)
                                         .ManageServersChildViewModel as MetricsViewModel;
            // The same collection goes back to the parent view model, which sends its modified
            // configs when the changes are applied.
            metricsViewModel.DeviceOrDatabaseConfigurations = Configurations;

            var configs = CurrentConfiguration;
            configs.AddNoNotify(m_measurementConfigUi);
            metricsViewModel.IsDeviceOrDatabaseConfigOverriden(configs, null);
            metricsViewModel.DisplayOrHideNotificationBar();

            base.OK(obj);
            IsBusy = false;
        }

        public override void Cancel(object obj)
        {
            IsBusy = true;
            // Only configs flagged Modified are restored; unmodified ones are left in place.
            var modifiedConfigurations = CurrentConfiguration.Where(i => i.Modified).ToList();

            foreach (var config in modifiedConfigurations)
            {
                // Matches on Config.Id against the snapshot taken when the dialog opened. If the
                // snapshot failed or the id is absent, there is nothing to restore and the config
                // stays as it is.
                var previousConfig = m_previousConfigurations?.SingleOrDefault(i => i.Config.Id == config.Config.Id);
                if (previousConfig == null)
                    continue;

                // The config is removed and its snapshot appended, so restored entries end up at
                // the end of Configurations. The snapshot objects have no OnMetricChanged
                // subscription from this dialog.
                Configurations.Remove(config);
                Configurations.Add(previousConfig);

            }

            // The restored collection goes back to the parent view model.
            var metricsViewModel = (ViewModelLocator.Main.ChildViewModel as ManageServersViewModel)
                                            .ManageServersChildViewModel as MetricsViewModel;
            metricsViewModel.DeviceOrDatabaseConfigurations = Configurations;

            base.Cancel(obj);
            IsBusy = false;
        }

        /// <summary>
        /// The filter runs again at this point, so a config that no longer matches when Cleanup
        /// runs keeps its subscription.
        /// </summary>
        public override void Cleanup()
        {
            foreach (MonitorMeasurmentConfigUI currentConfig in CurrentConfiguration)
            {
                currentConfig.OnMetricChanged -= m_handler;
            }

            base.Cleanup();
        }

        /// <summary>
        /// The command is created on first read and reused after that; it copies the current Period
        /// onto the configs.
        /// </summary>
        public RelayCommand CmdChangeAllPeriods
        {
            get
            {
                return m_cmdChangeAllPeriods ?? (m_cmdChangeAllPeriods = new RelayCommand(() =>
                {
                    ChangeAllPeriods();
                }));
            }
        }

        /// <summary>
        /// Created on first read and reused; it copies AlertPeriod onto the configs that qualify.
        /// </summary>
        public RelayCommand CmdChangeAllAlertPeriods
        {
            get
            {
                return m_cmdChangeAllAlertPeriods ?? (m_cmdChangeAllAlertPeriods = new RelayCommand(() =>
                {
                    ChangeAllAlertPeriods();
                }));
            }
        }
        #endregion
    }
}
