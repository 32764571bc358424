/*
 * Wraps one metric's settings for one monitored source so they can be edited and validated. The
 * constructor stores the config, the measurement definition and the source descriptor. Editable
 * properties read and write the config directly, while the measurement and source properties are
 * read-only pass-throughs. Each edit sets Modified, which re-raises IsSaveEnabled, and then raises
 * PropertyChanged and OnMetricChanged for the edited property. HasValidAlertConfiguration checks
 * threshold order before a save and adds any messages to a string the caller passes in.
 * CmdSaveConfigChanges passes the config and measurement to the alert view model to be saved.
 */
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.CRD.Types;
using System;
using SelsaRen.Monitor.Crd.Api;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Shared.Scheduler;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using SelsaRen.Monitor.Wpf.Properties;
using System.Linq;

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration.Data
{
    /// <summary>
    /// Editable wrapper over one metric's config for one source; setters write straight into the
    /// shared config object, mark the row modified and raise both the UI notification and
    /// OnMetricChanged.
    /// </summary>
    public class MonitorMeasurmentConfigUI : NotifyPropertyChanged
    {
        /// <summary>
        /// Every editable setter writes through this field, and CmdSaveConfigChanges passes the
        /// same field on. The object handed to the constructor is therefore the one that receives
        /// all edits.
        /// </summary>
        MonitorMeasurementConfig m_config;
        MonitorMeasurement  m_measurement;
        MonitorEmailProfile m_emailProfile;
        MonitorAlertActionProfile m_actionProfile;
        MonitorSourceDesc m_source;
        /// <summary>
        /// Only the editable setters set this to true. It goes back to false only through the
        /// public Modified setter.
        /// </summary>
        bool m_modified;

        /// <summary>
        /// Separate from PropertyChanged so listeners hear only user edits to config values, not
        /// Modified or IsSaveEnabled changes.
        /// </summary>
        public event PropertyChangedEventHandler OnMetricChanged;

        /// <summary>
        /// The arguments are stored as given, with no null checks. A null measurement or source
        /// makes later reads of properties such as Name, SourceName or PeriodEnabled throw
        /// NullReferenceException.
        /// </summary>
        public MonitorMeasurmentConfigUI(MonitorMeasurementConfig config, 
            MonitorMeasurement measurment,
            MonitorEmailProfile email, 
            MonitorAlertActionProfile actionProfile,
            MonitorSourceDesc source)
        {
            m_config = config;
            m_measurement = measurment;
            m_emailProfile = email;
            m_actionProfile = actionProfile;
            m_source = source;

            m_modified = false;
        }

        /// <summary>
        /// The lambda only supplies the property name. For example, () =&gt; this.Period yields
        /// "Period", which becomes the event argument's PropertyName.
        /// </summary>
        private void NotifyMetricChanged<T>(Expression<Func<T>> property)
        {
            // The event is null until someone subscribes, so with no listeners no event is raised.
            if (OnMetricChanged != null)
            {
                OnMetricChanged(this, new PropertyChangedEventArgs(property.GetMemberInfo().Name));
            }
        }

        public MonitorMeasurementConfig Config
        {
            get
            {
                return m_config;
            }
        }

        public bool Modified 
        {   
            get
            {
                return m_modified;
            }
            set 
            { 
                // There is no equality check. Setting the same value again still raises Modified
                // and IsSaveEnabled.
                m_modified = value;
                // IsSaveEnabled depends on the error state, so it is re-raised with every edit.
                Notify(() => this.Modified);
                Notify(() => this.IsSaveEnabled);
            }
        }

        /// <summary>
        /// Range attributes supply the lower bounds of 1 enforced by the validation framework.
        /// </summary>
        [Range(1, long.MaxValue)]
        public long Period
        {
            get
            {
                return m_config.Period;
            }
            set
            {
                // The config is updated before any notification, so handlers that read Period or
                // Config already see the new value. Every editable setter below follows this
                // order: write, mark modified, notify the UI, then notify metric listeners.
                // Assigning an unchanged value still marks the row modified.
                m_config.Period = value;
                Modified = true;

                Notify(() => this.Period);
                NotifyMetricChanged(() => this.Period);
            }
        }


        /// <summary>
        /// This is worked out on each read and is never notified, since the measurement it depends
        /// on is fixed at construction.
        /// </summary>
        public bool PeriodEnabled
        {
            get
            {
                // Wait statistics sampling period cannot be edited.
                if (m_measurement.Id == MeasurementGuid.SqlWaitStats)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The setter does not check the range itself. A value of 0 is still written to the config,
        /// and the attribute only shows up as a validation error.
        /// </summary>
        [Range(1, int.MaxValue)]
        public int AlertThresholdCounter
        {
            get
            {
                return m_config.AlertThresholdCounter;
            }
            set
            {
                m_config.AlertThresholdCounter = value;
                Modified = true;

                Notify(() => this.AlertThresholdCounter);
                NotifyMetricChanged(() => this.AlertThresholdCounter);
            }
        }

        public bool AlertEnabled
        {
            get
            {
                return m_config.AlertEnabled;
            }
            set
            {
                m_config.AlertEnabled = value;
                Modified = true;

                Notify(() => this.AlertEnabled);
                NotifyMetricChanged(() => this.AlertEnabled);
            }
        }

        /// <summary>
        /// Null means this level is not used. HasValidAlertConfiguration drops null levels before
        /// checking that the others are in order.
        /// </summary>
        [ThresholdValidation(ErrorMessageResourceName =
            "InvalidAlertThresholdValue",
            ErrorMessageResourceType =
            typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueLow
        {
            get
            {
                return m_config.AlertThresholdValueLow;
            }
            set
            {
                m_config.AlertThresholdValueLow = value;
                Modified = true;

                Notify(() => this.AlertThresholdValueLow);
                NotifyMetricChanged(() => this.AlertThresholdValueLow);
            }
        }

        [ThresholdValidation(ErrorMessageResourceName =
            "InvalidAlertThresholdValue",
            ErrorMessageResourceType =
            typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueMedium
        {
            get
            {
                return m_config.AlertThresholdValueMedium;
            }
            set
            {
                m_config.AlertThresholdValueMedium = value;
                Modified = true;

                Notify(() => this.AlertThresholdValueMedium);
                NotifyMetricChanged(() => this.AlertThresholdValueMedium);
            }
        }

        [ThresholdValidation(ErrorMessageResourceName =
            "InvalidAlertThresholdValue",
            ErrorMessageResourceType =
            typeof(Properties.GuiStrings))]
        public double? AlertThresholdValueHigh
        {
            get
            {
                return m_config.AlertThresholdValueHigh;
            }
            set
            {
                m_config.AlertThresholdValueHigh = value;
                Modified = true;

                Notify(() => this.AlertThresholdValueHigh);
                NotifyMetricChanged(() => this.AlertThresholdValueHigh);
            }
        }

        /// <summary>
        /// This comes from the config and is read-only. HasValidAlertConfiguration decides
        /// threshold direction from the measurement's AlertOperator instead.
        /// </summary>
        public char AlertOperator
        {
            get
            {
                return m_config.AlertOperator;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_config.Enabled;
            }
            set
            {
                m_config.Enabled = value;
                Modified = true;

                Notify(() => this.Enabled);
                NotifyMetricChanged(() => this.Enabled);
            }
        }

        public Guid? EmailProfileId
        {
            get
            {
                return m_config.EmailProfileId;
            }
            set
            {
                // Guid.Empty is ignored so the previous profile stays, while null still clears it.
                if (value == Guid.Empty) return;

                m_config.EmailProfileId = value;
                Modified = true;

                Notify(() => this.EmailProfileId);
                NotifyMetricChanged(() => this.EmailProfileId);
            }
        }

        public Guid? ActionProfileId
        {
            get
            {
                return m_config.AlertActionProfileId;
            }
            set
            {
                // Same rule as EmailProfileId: empty is ignored, null clears.
                if (value == Guid.Empty) return;

                m_config.AlertActionProfileId = value;
                Modified = true;

                Notify(() => this.ActionProfileId);
                NotifyMetricChanged(() => this.ActionProfileId);
            }
        }

        /// <summary>
        /// When this is true, HasValidAlertConfiguration returns true at once and the three
        /// thresholds are not checked.
        /// </summary>
        public bool AlertUsingBaselines
        {
            get
            {
                return m_config.AlertUsingBaselines;
            }
            set
            {
                m_config.AlertUsingBaselines = value;
                Modified = true;

                Notify(() => this.AlertUsingBaselines);
                NotifyMetricChanged(() => this.AlertUsingBaselines);
            }
        }

        // measurement fields

        public string Name
        {
            get
            {
                return m_measurement.Name;
            }
        }

        public MeasurementType Type
        {
            get
            {
                return m_measurement.Type;
            }
        }

        public MeasurementGroup Group
        {
            get
            {
                return m_measurement.Group;
            }
        }

        public string Description
        {
            get
            {
                return m_measurement.Description;
            }
        }

        public string UnitOfMeasurement
        {
            get
            {
                return m_measurement.UnitOfMeasurement;
            }
        }

        public string Caption
        {
            get
            {
                return m_measurement.Caption;
            }
        }

        public Guid MeasurementId
        {   
            get
            {
                return m_measurement.Id;
            }
        }

        /// <summary>
        /// This is the inverse of the measurement flag. For example, a metric defined as a whole
        /// number gives false here.
        /// </summary>
        public bool IsNotWholeNumber
        {
            get
            {
                return !m_measurement.IsWholeNumber;
            }
        }

        // source fields

        public string SourceName
        {
            get
            {
                return m_source.Name;
            }
        }

        /// <summary>
        /// Availability, database status and role change metrics are on/off only, so their settings
        /// are hidden.
        /// </summary>
        public Visibility Configurable
        {
            get
            {
                if (m_measurement.Id == MeasurementGuid.SqlServerAvailability ||
                    m_measurement.Id == MeasurementGuid.DbDatabaseStatus ||
                    m_measurement.Id == MeasurementGuid.AlwaysOnNodeRoleChange)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private bool m_isItemOverridden;
        /// <summary>
        /// This flag is kept only in this object and is never written to the config. Unlike the
        /// editable setters, it notifies only when the value actually changes and does not mark the
        /// row modified.
        /// </summary>
        public bool IsItemOverridden
        {
            get { return m_isItemOverridden; }
            set 
                {
                    if (m_isItemOverridden != value) 
                    {
                        m_isItemOverridden = value;
                        Notify(() => this.IsItemOverridden);
                    }
                }
        }

        public bool IsDeviceOrDatabaseMetric
        {
            get
            {
                // Only sources with a parent, such as a device or database under a server, can
                // qualify.
                if (m_source.ParentId != Guid.Empty)
                {
                    // Any of three conditions is enough for a child source. A Databases-group
                    // metric qualifies, and so does the network interface bytes metric or any
                    // Performance-type metric. A source with an empty ParentId returns false
                    // whatever the metric is.
                    if (Group == SelsaRen.Monitor.Shared.Scheduler.MeasurementGroup.Databases ||
                        MeasurementId == MeasurementGuid.PcNetworkInterfaceBytesTotalPerSec ||
                        Type == SelsaRen.Monitor.Shared.Scheduler.MeasurementType.Performance)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the path shown in error messages, e.g. machine\server\database for a database;
        /// unknown source types throw.
        /// </summary>
        private string GetConfigItemName()
        {
            MonitoredObjectType type = m_source.Type;

            // A Group source is named by its group name alone, and a Computer source by its
            // machine name alone. The other types build backslash-joined paths starting from the
            // machine name.
            if(type == MonitoredObjectType.Group)
            {
                return m_source.GroupName;
            }

            if(type == MonitoredObjectType.Computer)
            {
                return m_source.MachineName;
            }

            if(type == MonitoredObjectType.NetworkInterface)
            {
                return string.Format("{0}\\{1}", m_source.MachineName, m_source.DeviceName);
            }

            if(type == MonitoredObjectType.Service)
            {
                return string.Format("{0}\\{1}", m_source.MachineName, m_source.ServerName);
            }

            if(type == MonitoredObjectType.Database)
            {
                return string.Format("{0}\\{1}\\{2}", 
                    m_source.MachineName, 
                    m_source.ServerName, 
                    m_source.DatabaseName);
            }

            // This exception escapes from HasValidAlertConfiguration whenever it tries to build an
            // error message for a source of an unlisted type.
            throw new ArgumentException("Unknown object type");
        }

        /// <summary>
        /// Appends a message to error for each problem found and returns false only when two or
        /// more thresholds are out of order. Disabled rows and baseline alerts are not checked.
        /// </summary>
        public bool HasValidAlertConfiguration(ref string error)
        {
            if (!Enabled || 
                !AlertEnabled || 
                AlertUsingBaselines)
            {
                return true;
            }

            // The order low, medium, high matters, because the order check below compares
            // positions in this list.
            List<double?> thresholdValues = new List<double?>
            {
                AlertThresholdValueLow,
                AlertThresholdValueMedium,
                AlertThresholdValueHigh
            };

            // All three thresholds empty adds a message, yet the method still returns true because
            // the count below is zero and the order check passes.
            if (!thresholdValues.Any(x => x.HasValue) && AlertEnabled)
            {
                // String.Concat treats a null error as empty, so a caller may start with null.
                // Each message is prefixed with a newline and a space, so several rows can add to
                // the same string.
                error = String.Concat(
                    error,
                    "\n ",
                    string.Format(GuiStrings.MetricForHasInvalidAlertThresholdValues,
                                    this.Caption,
                                    this.GetConfigItemName()));
            }

            // Filtering keeps the remaining levels in their original order. For example, low null,
            // medium 20 and high 10 give [20, 10], and only the levels that are set are compared.
            List<double> enabledThresholdValues = 
                thresholdValues
                    .Where(x => x.HasValue)
                    .Select(y => y.Value)
                    .ToList();

            // A single threshold has no order to check.
            if (enabledThresholdValues.Count == 1)
            {
                // A count of zero does not return here. It reaches the order check, where an empty
                // sequence equals its sorted copy.
                return true;
            }

            // For '>' or '=' levels must rise from low to high, e.g. 10, 20, 30; otherwise they
            // must fall, e.g. 30, 20, 10. Equal values pass either way.
            var increasingAlert = 
                m_measurement.AlertOperator == '>' || 
                m_measurement.AlertOperator == '=';
        
            // Compares the values in low, medium, high order against a sorted copy, skipping empty
            // levels.
            if (enabledThresholdValues.SequenceEqual(
                increasingAlert 
                    ? enabledThresholdValues.OrderBy(x => x) 
                    : enabledThresholdValues.OrderByDescending(x => x)))
            {
                return true;
            }

            // This is reached only when the order check fails. For example, with operator '>' and
            // thresholds 30, 20, 10, the ascending copy is 10, 20, 30. The sequences differ, so a
            // message is added and false is returned.
            error = String.Concat(
                error, 
                "\n ", 
                string.Format(GuiStrings.MetricForHasInvalidAlertThresholdValues,
                                this.Caption,
                                this.GetConfigItemName()));
            return false;
        }

        /// <summary>
        /// This is the inverse of the inherited HasErrors. It is re-notified only through the
        /// Modified setter, so it refreshes whenever an editable property changes.
        /// </summary>
        public bool IsSaveEnabled
        {
            get
            {
                if (this.HasErrors)
                {
                    return false;
                }
                return true;
            }
        }

        private RelayCommand<bool> m_cmdSaveConfigChanges;
        public RelayCommand<bool> CmdSaveConfigChanges
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance. The bool parameter is forwarded unchanged to
                // SaveMeasurementConfigSettings. MonitorConfigUI receives only the config and
                // measurement, not the source or the profiles.
                return m_cmdSaveConfigChanges ??
                    (m_cmdSaveConfigChanges = new RelayCommand<bool>((param) =>
                      {
                          // Assumes the current child view model is the alert view; any other type
                          // makes viewModel null and the call throws.
                          AlertViewModel viewModel =ViewModelLocator.Main.ChildViewModel as AlertViewModel;
                          viewModel.SaveMeasurementConfigSettings(new MonitorConfigUI(m_config, m_measurement), param);
                      }));
            }
        }
    }
}
