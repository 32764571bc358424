/*
 * Wraps one stored measurement configuration for editing in the administration screens, adding
 * display names from the monitored objects and metadata from the matching measurement. Each
 * constructor copies the stored values through the overridden setters and then clears Modified, so
 * only later edits mark the item changed. Every editable setter raises change notification for
 * itself and for SaveEnabled, which depends on the validation errors reported by HasErrors. Before
 * saving, HasValidAlertConfiguration checks that enabled alerts have at least one threshold, in an
 * order that matches the alert operator, and appends a readable message for each failing item. The
 * save command hands the item to the alert view model.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using System.Windows;
using GalaSoft.MvvmLight.Command;

namespace SelsaRen.Monitor.Wpf.ViewModels.Administration.Data
{
    public class MonitorConfigUI : MonitorMeasurementConfig
    {
        private long m_period;

        private bool m_alertEnabled;
        private double? m_alertThresholdValueMedium;
        private double? m_alertThresholdValueLow;

        private bool m_enabled;

        private double? m_alertThresholdValueHigh;
        /// <summary>
        /// Backing field for Modified; each overridden setting's setter sets it, and the
        /// constructors clear it after copying.
        /// </summary>
        private bool m_modified;

        private int m_alertThresholdCounter;

        private bool m_isNotWholeNumber;

        private bool m_isItemOverridden;

        #region Constructor
        /// <summary>
        /// Resolves each display name by matching the id against allobjects together with the
        /// expected object type, so an id found only under another type yields a null name. A
        /// missing measurement leaves the metadata properties at their defaults. Both allobjects
        /// and measurments are enumerated unconditionally, so neither may be null.
        /// </summary>
        public MonitorConfigUI(MonitorMeasurementConfig data, IEnumerable<MonitoredObjectsView> allobjects, IEnumerable<MonitorMeasurement> measurments)
		{
			Id = data.Id;
			GroupId = data.GroupId;
			MachineId = data.MachineId;
			ServerId = data.ServerId;
			DatabaseId = data.DatabaseId;
            MeasurementId = data.MeasurementId;

            Period = data.Period;

			AlertEnabled = data.AlertEnabled;
			AlertOperator = data.AlertOperator;
            AlertThresholdCounter = data.AlertThresholdCounter;
			AlertThresholdValueLow = data.AlertThresholdValueLow;
			AlertThresholdValueMedium = data.AlertThresholdValueMedium;
			AlertThresholdValueHigh = data.AlertThresholdValueHigh;
		    AlertThresholdCounter = data.AlertThresholdCounter;
			
			Enabled = data.Enabled;

			// group name
			var group = allobjects.FirstOrDefault(p => p.Id == GroupId && p.Type == MonitoredObjectType.Group);
			var machine = allobjects.FirstOrDefault(p => p.Id == MachineId && p.Type == MonitoredObjectType.Machine);
			var server = allobjects.FirstOrDefault(p => p.Id == ServerId && p.Type == MonitoredObjectType.Server);
			var db = allobjects.FirstOrDefault(p => p.Id == DatabaseId && p.Type == MonitoredObjectType.Database);
			var measurement = measurments.FirstOrDefault(p => p.Id == MeasurementId);

			GroupName = group == null ? null : group.Name;
			MachineName = machine == null ? null : machine.Name;
			ServerName = server == null ? null : server.Name;
			DatabaseName = db == null ? null : db.Name;

			if (measurement != null)
			{
				Type = measurement.Type;
				Group = measurement.Group;
				Description = measurement.Description;
				Name = measurement.Name;
				Caption = measurement.Caption;
				Tag = measurement.Tag;
                UnitOfMeasurement = measurement.UnitOfMeasurement;
                IsSimple = measurement.IsSimple;
			    // The UI flag is the inverse of the measurement's IsWholeNumber.
			    IsNotWholeNumber = !measurement.IsWholeNumber;
			}

            // Must stay last: the overridden setters used above each set Modified to true, and
            // clearing it here makes a freshly loaded item read as unchanged.
            Modified = false;
		}

        /// <summary>
        /// Variant for a single known measurement. allobjects is optional; when it is null, the
        /// group, machine, server and database names stay null. Modified is cleared before the
        /// metadata block, and none of the later assignments sets it again.
        /// </summary>
        public MonitorConfigUI(MonitorMeasurementConfig data, MonitorMeasurement measurement, IEnumerable<MonitoredObjectsView> allobjects = null)
        {
            Id = data.Id;
            GroupId = data.GroupId;
            MachineId = data.MachineId;
            ServerId = data.ServerId;
            DatabaseId = data.DatabaseId;
            MeasurementId = data.MeasurementId;

            Period = data.Period;

            AlertEnabled = data.AlertEnabled;
            AlertOperator = data.AlertOperator;
            AlertThresholdCounter = data.AlertThresholdCounter;
            AlertThresholdValueLow = data.AlertThresholdValueLow;
            AlertThresholdValueMedium = data.AlertThresholdValueMedium;
            AlertThresholdValueHigh = data.AlertThresholdValueHigh;
            AlertThresholdCounter = data.AlertThresholdCounter;

            Enabled = data.Enabled;
            Modified = false;

            if (measurement != null)
            {
                Type = measurement.Type;
                Group = measurement.Group;
                Description = measurement.Description;
                Name = measurement.Name;
                Caption = measurement.Caption;
                Tag = measurement.Tag;
                UnitOfMeasurement = measurement.UnitOfMeasurement;
                IsSimple = measurement.IsSimple;
                IsNotWholeNumber = !measurement.IsWholeNumber;
            }

            if (allobjects != null)
            {
                // group name
                var group = allobjects.FirstOrDefault(p => p.Id == GroupId && p.Type == MonitoredObjectType.Group);
                var machine = allobjects.FirstOrDefault(p => p.Id == MachineId && p.Type == MonitoredObjectType.Machine);
                var server = allobjects.FirstOrDefault(p => p.Id == ServerId && p.Type == MonitoredObjectType.Server);
                var db = allobjects.FirstOrDefault(p => p.Id == DatabaseId && p.Type == MonitoredObjectType.Database);
                    
                GroupName = group == null ? null : group.Name;
                MachineName = machine == null ? null : machine.Name;
                ServerName = server == null ? null : server.Name;
                DatabaseName = db == null ? null : db.Name;
            }            
        }
        #endregion
        #region Public members

        #region Properties

        public string GroupName { get; set; }

        public string MachineName { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Joins the machine name and the resolved server name. For example, MachineName "HOST"
        /// with ServerName "INST" gives "HOST\INST", while ServerName "." or an empty ServerName
        /// gives just "HOST".
        /// </summary>
        public string ServerFullName
        {
            get { return string.Format("{0}{1}", MachineName, ResolvedServerName); }
        }

        /// <summary>
        /// Prefixes a backslash so the result can be appended directly to a machine name; an empty
        /// or "." server name contributes nothing.
        /// </summary>
        public string ResolvedServerName
        {
            get
            {
                if (string.IsNullOrEmpty(ServerName) || ServerName.Equals("."))
                {
                    return string.Empty;
                }

                return "\\" + ServerName;
            }
        }

        public string DatabaseName { get; set; }
        public string MeasurementName { get; set; }

        public MeasurementType Type { get; set; }

        public MeasurementGroup Group { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }

        public string Caption { get; set; }

        public string Tag { get; set; }

        public string UnitOfMeasurement { get; set; }

        public bool IsSimple { get; set; }

        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged.
        /// </summary>
        public bool Modified
        {
            get { return m_modified; }
            set
            {
                if (m_modified != value)
                {
                    m_modified = value;
                }
                Notify(() => Modified);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The Range attribute rejects periods below 1 during validation. Each set marks the item
        /// modified and re-notifies SaveEnabled, so bound save controls re-read it; the other
        /// overridden settings below follow the same pattern.
        /// </summary>
        [Range(1, long.MaxValue)]
        public override long Period
        {
            get { return m_period; }
            set
            {
                m_period = value;
                Modified = true;
                Notify(() => Period);
                Notify(() => SaveEnabled);
            }
        }

        public override bool AlertEnabled
        {
            get { return m_alertEnabled; }
            set
            {
                m_alertEnabled = value;
                Modified = true;
                Notify(() => AlertEnabled);
                Notify(() => SaveEnabled);
            }
        }

        /// <summary>
        /// Thresholds are nullable; the ordering checks below treat an unset level as imposing no
        /// bound.
        /// </summary>
        [ThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof (GuiStrings))]
        public override double? AlertThresholdValueLow
        {
            get { return m_alertThresholdValueLow; }
            set
            {
                m_alertThresholdValueLow = value;
                Modified = true;
                Notify(() => AlertThresholdValueLow);
                Notify(() => SaveEnabled);
            }
        }

        [ThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof (GuiStrings))]
        public override double? AlertThresholdValueMedium
        {
            get { return m_alertThresholdValueMedium; }
            set
            {
                m_alertThresholdValueMedium = value;
                Modified = true;
                Notify(() => AlertThresholdValueMedium);
                Notify(() => SaveEnabled);
            }
        }

        [ThresholdValidation(ErrorMessageResourceName = "InvalidAlertThresholdValue", ErrorMessageResourceType = typeof (GuiStrings))]
        public override double? AlertThresholdValueHigh
        {
            get { return m_alertThresholdValueHigh; }
            set
            {
                m_alertThresholdValueHigh = value;
                Modified = true;
                Notify(() => AlertThresholdValueHigh);
                Notify(() => SaveEnabled);
            }
        }

        /// <summary>
        /// The Range attribute requires at least 1.
        /// </summary>
        [Range(1, long.MaxValue)]
        public override int AlertThresholdCounter
        {
            get { return m_alertThresholdCounter; }
            set
            {
                m_alertThresholdCounter = value;
                Modified = true;
                Notify(() => AlertThresholdCounter);
                Notify(() => SaveEnabled);
            }
        }

        public override bool Enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                Modified = true;
                Notify(() => Enabled);
                Notify(() => SaveEnabled);
            }
        }
        #endregion

        /// <summary>
        /// Unlike the overridden settings, setting this does not touch Modified.
        /// </summary>
        public bool IsNotWholeNumber
        {
            get { return m_isNotWholeNumber; }
            set
            {
                m_isNotWholeNumber = value;
                Notify(() => IsNotWholeNumber);
            }
        }

        /// <summary>
        /// Returns Collapsed for the two measurement ids named by the MeasurementGuid constants and
        /// Visible for every other measurement, so it can bind directly to an element's Visibility.
        /// </summary>
        public Visibility Configurable
        {
            get
            {
                if (MeasurementId == MeasurementGuid.SqlServerAvailability || MeasurementId == MeasurementGuid.DbDatabaseStatus)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes, and leaves Modified untouched.
        /// </summary>
        public bool IsItemOverridden
        {
            get { return m_isItemOverridden; }
            set
            {
                if (m_isItemOverridden != value)
                {
                    m_isItemOverridden = value;
                    Notify(() => IsItemOverridden);
                }
            }
        }
        #endregion

        #region Validation

        #region Properties

        /// <summary>
        /// A null config counts as not measured; otherwise the result is just Enabled.
        /// </summary>
        public static bool IsMeasured(MonitorConfigUI config)
        {
            if (config == null)
            {
                return false;
            }
            return config.Enabled;
        }

        /// <summary>
        /// Only an item that is both enabled and alert-enabled can fail. It fails when all three
        /// thresholds are unset or when their order contradicts AlertOperator. The message is
        /// appended to error after a newline, so one string can collect failures from many items.
        /// Items without a database use GetConfigItemName for the message; if that name is empty,
        /// nothing is appended, but false is still returned.
        /// </summary>
        public bool HasValidAlertConfiguration(ref string error)
        {
            if (m_enabled && m_alertEnabled)
            {
                if ((!m_alertThresholdValueHigh.HasValue && !m_alertThresholdValueMedium.HasValue && !m_alertThresholdValueLow.HasValue) ||
                    !IsAlertThresholdValidForGreaterThanOperator() || !IsAlertThresholdValidForLessThanOperator())
                {
                    if (string.IsNullOrEmpty(DatabaseName))
                    {
                        string name = GetConfigItemName();

                        if (!string.IsNullOrEmpty(name))
                        {
                            error += "\n " + string.Format(GuiStrings.MetricForHasInvalidAlertThresholdValues, Caption, name);
                        }
                    }
                    else
                    {
                        // Database-level items are named by caption, full server name such as
                        // "HOST\INST", and database name.
                        error += "\n " +
                                 string.Format(GuiStrings.MetricForServerAndDatabaseHasInvalidAlertThresholdValues, 
                                 Caption, ServerFullName, DatabaseName);
                    }

                    return false;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Picks the most general level that is set. It returns the group when machine, server and
        /// database are all empty, and the machine when only server and database are empty. It
        /// returns the full server name when only the database is empty and the measurement is not
        /// an OS one, and an empty string otherwise. Example: MachineName "HOST", ServerName "INST"
        /// and Type OS give an empty name.
        /// </summary>
        private string GetConfigItemName()
        {
            if (string.IsNullOrEmpty(MachineName) && string.IsNullOrEmpty(ServerName) && string.IsNullOrEmpty(DatabaseName))
            {
                return GroupName;
            }

            if (string.IsNullOrEmpty(ServerName) && string.IsNullOrEmpty(DatabaseName))
            {
                return MachineName;
            }

            if (string.IsNullOrEmpty(DatabaseName) && Type != MeasurementType.OS)
            {
                return ServerFullName;
            }

            return string.Empty;
        }

        /// <summary>
        /// For '&gt;', the levels must not decrease from Low to Medium to High. A missing High
        /// becomes double.MaxValue and a missing Low becomes double.MinValue, so an unset level
        /// never fails a comparison. Example: Low 70, Medium 80, High 90 passes; Low 80 and High 70
        /// with no Medium fails. Any other operator passes.
        /// </summary>
        private bool IsAlertThresholdValidForGreaterThanOperator()
        {
            if (AlertOperator == '>')
            {
                // Without Medium, only High against Low is compared.
                if (!m_alertThresholdValueMedium.HasValue && (m_alertThresholdValueHigh ?? double.MaxValue) < (m_alertThresholdValueLow ?? double.MinValue))
                {
                    return false;
                }

                if (m_alertThresholdValueMedium.HasValue && (((m_alertThresholdValueHigh ?? double.MaxValue) < m_alertThresholdValueMedium.Value && m_alertThresholdValueMedium.HasValue) ||
                    ((m_alertThresholdValueHigh ?? double.MaxValue) < (m_alertThresholdValueLow ?? double.MinValue)) ||
                    (m_alertThresholdValueMedium < (m_alertThresholdValueLow ?? double.MinValue) && m_alertThresholdValueMedium.HasValue)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of the '&gt;' check: for '&lt;', the levels must not increase from Low to Medium
        /// to High, so Low 30, Medium 20, High 10 passes. Here a missing High becomes
        /// double.MinValue and a missing Low becomes double.MaxValue.
        /// </summary>
        private bool IsAlertThresholdValidForLessThanOperator()
        {
            if (AlertOperator == '<')
            {
                if (!m_alertThresholdValueMedium.HasValue && (m_alertThresholdValueHigh ?? double.MinValue) > (m_alertThresholdValueLow ?? double.MaxValue))
                {
                    return false;
                }

                // Because && binds tighter than ||, the second and third clauses are evaluated
                // even when Medium is unset. A lifted comparison against a null Medium is false,
                // and High against Low repeats the check above, so the outcome is the same as if
                // all three clauses were guarded.
                if (m_alertThresholdValueMedium.HasValue && ((m_alertThresholdValueHigh ?? double.MinValue) > m_alertThresholdValueMedium.Value && m_alertThresholdValueMedium.HasValue) ||
                    ((m_alertThresholdValueHigh ?? double.MinValue) > (m_alertThresholdValueLow ?? double.MaxValue)) || 
                    (m_alertThresholdValueMedium > (m_alertThresholdValueLow ?? double.MaxValue) && m_alertThresholdValueMedium.HasValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors HasErrors from the base; each editable setter notifies this property so the
        /// binding re-reads it.
        /// </summary>
        public bool SaveEnabled
        {
            get
            {
                if (HasErrors)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Commands
        private RelayCommand<bool> m_cmdSaveConfigChanges;

        /// <summary>
        /// Created on first access and then reused. When run, it passes this item and the bool
        /// parameter to SaveMeasurementConfigSettings on the main view model's current child, which
        /// must then be an AlertViewModel.
        /// </summary>
        public RelayCommand<bool> CmdSaveConfigChanges
        {
            get
            {
                return m_cmdSaveConfigChanges ??
                       (m_cmdSaveConfigChanges = new RelayCommand<bool>((param) => (ViewModelLocator.Main.ChildViewModel as AlertViewModel).SaveMeasurementConfigSettings(this, param)));
            }
        }
        #endregion

        #endregion
    }
}
