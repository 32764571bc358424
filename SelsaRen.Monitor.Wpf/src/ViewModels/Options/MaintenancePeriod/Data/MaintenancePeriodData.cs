using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Properties;
using Telerik.Windows.Data;

namespace SelsaRen.Monitor.Wpf.ViewModels.Options.MaintenancePeriod.Data
{
    /// <summary>
    /// Maintenance window viewmodel
    /// </summary>
    public class MaintenancePeriodData : NotifyPropertyChanged
    {
        /// <summary>
        /// Maintenance period data change event argument
        /// </summary>
        public delegate void MaintenancePeriodDataChangedDelegate();
        /// <summary>
        /// Gets, sets maintenance period data change event argument
        /// </summary>
        public event MaintenancePeriodDataChangedDelegate MaintenancePeriodDataChanged;
        /// <summary>
        /// Name of the maintenance period
        /// </summary>
        private string m_maintenancePeriodName;
        /// <summary>
        /// Indicates if maintenance period is enabled
        /// </summary>
        private bool m_enabled = true;
        /// <summary>
        /// Schedule type
        /// </summary>
        private ScheduleType m_scheduleType;
        /// <summary>
        /// Occurs once start date and time
        /// </summary>
        private DateTimeOffset m_startDateTime = DateTimeOffset.Now;
        /// <summary>
        /// Occurs once end date and time
        /// </summary>
        private DateTimeOffset m_endDateTime = DateTimeOffset.Now.AddHours(1);
        /// <summary>
        /// Indicates weather GUI elements representing occurs once should be visible
        /// </summary>
        private Visibility m_scheduleTypeOnceVisibility;
        /// <summary>
        /// Indicates weather GUI elements representing recurring should be visible
        /// </summary>
        private Visibility m_scheduleTypeRecurringVisibility;
        /// <summary>
        /// Frequency type
        /// </summary>
        private FrequencyType m_frequencyType = FrequencyType.Weekly;
        /// <summary>
        /// List of available frequency types
        /// </summary>
        private IEnumerable<EnumMemberViewModel> m_frequencyTypeList = EnumDataSource.FromType<FrequencyType>();
        /// <summary>
        /// Selected frequency type value
        /// </summary>
        private int m_selectedFrequencyTypeValue;
        /// <summary>
        /// Frequency interval
        /// </summary>
        private int m_frequencyInterval = 1;
        /// <summary>
        /// Indicates weather GUI elements representing daily or weekly frequency type should be visible
        /// </summary>
        private Visibility m_frequencyTypeDailyWeeklyVisibility;
        /// <summary>
        /// Indicates weather GUI elements representing weekly frequency type should be visible
        /// </summary>
        private Visibility m_frequencyTypeWeeklyVisibility;
        /// <summary>
        /// Indicates weather GUI elements representing monthly frequency type should be visible
        /// </summary>
        private Visibility m_frequencyTypeMonthlyVisibility = Visibility.Collapsed;
        /// <summary>
        /// Week days
        /// </summary>
        private DaysOfWeek m_weekDays;
        /// <summary>
        /// Day of the month
        /// </summary>
        private int m_dayOfMonth = 1;
        /// <summary>
        /// Duration start time
        /// </summary>
        private DateTimeOffset m_startTime = DateTimeOffset.Now;
        /// <summary>
        /// Duration end time
        /// </summary>
        private DateTimeOffset m_endTime = DateTimeOffset.Now.AddHours(1);
        /// <summary>
        /// Start date for recurring
        /// </summary>
        private DateTimeOffset m_startDate = DateTimeOffset.Now;
        /// <summary>
        /// Maintenance period description
        /// </summary>
        private string m_description;

        /// <summary>
        /// Gets, sets maintenance period's id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the maintenance period
        /// </summary>
        [Required]
        public string MaintenancePeriodName
        {
            get
            {
                return m_maintenancePeriodName;
            }
            set
            {
                if (m_maintenancePeriodName != value)
                {
                    m_maintenancePeriodName = value;

                    // The change event is raised only for a name change, and before the property
                    // notification.
                    if (MaintenancePeriodDataChanged != null)
                        MaintenancePeriodDataChanged();

                    Notify(() => MaintenancePeriodName);
                }
            }
        }

        /// <summary>
        /// Indicates if the maintenance window is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;

                    Notify(() => Enabled);
                }
            } 
        }

        /// <summary>
        /// Gets, sets schedule type
        /// </summary>
        public ScheduleType ScheduleType
        {
            // The getter, not the setter, sets both schedule visibility flags: a change of
            // ScheduleType notifies ScheduleType, and the view re-reading it is what switches the
            // once and recurring panels. Until ScheduleType is first read, both flags hold their
            // default value.
            get
            {
                if (m_scheduleType == ScheduleType.OccurOnce)
                {
                    ScheduleTypeOnceVisibility = Visibility.Visible;
                    ScheduleTypeRecurringVisibility = Visibility.Collapsed;
                }
                else
                {
                    ScheduleTypeRecurringVisibility = Visibility.Visible;
                    ScheduleTypeOnceVisibility = Visibility.Collapsed;
                }

                return m_scheduleType;
            }
            set
            {
                // Description is notified because its text depends on the schedule type.
                if (m_scheduleType != value)
                {
                    m_scheduleType = value;

                    Notify(() => Description);
                    Notify(() => ScheduleType);
                }; ;
            }
        }

        /// <summary>
        /// Gets, sets occur once GUI elements visibility state
        /// </summary>
        public Visibility ScheduleTypeOnceVisibility
        {
            get
            {
                return m_scheduleTypeOnceVisibility;
            }
            set
            {
                m_scheduleTypeOnceVisibility = value;

                Notify(() => ScheduleTypeOnceVisibility);
            }
        }

        /// <summary>
        /// Gets, sets recurring GUI elements visibility state
        /// </summary>
        public Visibility ScheduleTypeRecurringVisibility
        {
            get
            {
                return m_scheduleTypeRecurringVisibility;
            }
            set
            {
                m_scheduleTypeRecurringVisibility = value;

                Notify(() => ScheduleTypeRecurringVisibility);
            }
        }

        /// <summary>
        /// Gets, sets occurs once start date and time
        /// </summary>
        public DateTimeOffset StartDateTime
        {
            get
            {
                return m_startDateTime;
            }
            set
            {
                if (m_startDateTime != value)
                {
                    m_startDateTime = value;

                    Notify(() => Description);
                    Notify(() => StartDateTime);
                }
            }
        }

        /// <summary>
        /// Gets, sets occurs once end date and time
        /// </summary>
        public DateTimeOffset EndDateTime
        {
            get
            {
                return m_endDateTime;
            }
            set
            {
                if (m_endDateTime != value)
                {
                    m_endDateTime = value;

                    Notify(() => Description);
                    Notify(() => EndDateTime);
                }
            }
        }

        /// <summary>
        /// Gets, sets frequency type
        /// </summary>
        public FrequencyType FrequencyType
        {
            get
            {
                return m_frequencyType;
            }
            set
            {
                if (m_frequencyType != value)
                {
                    m_frequencyType = value;

                    // Visibility here is set only when the frequency changes. The initial Weekly
                    // value never passes through this setter, so the daily/weekly and weekly flags
                    // start at their default value while the monthly flag starts collapsed.
                    if(m_frequencyType == FrequencyType.Daily)
                    {
                        FrequencyTypeDailyWeeklyVisibility = Visibility.Visible;
                        FrequencyTypeWeeklyVisibility = Visibility.Collapsed;
                        FrequencyTypeMonthlyVisibility = Visibility.Collapsed;
                    }
                    else if (m_frequencyType == FrequencyType.Weekly)
                    {
                        FrequencyTypeDailyWeeklyVisibility = Visibility.Visible;
                        FrequencyTypeWeeklyVisibility = Visibility.Visible;
                        FrequencyTypeMonthlyVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        FrequencyTypeDailyWeeklyVisibility = Visibility.Collapsed;
                        FrequencyTypeWeeklyVisibility = Visibility.Collapsed;
                        FrequencyTypeMonthlyVisibility = Visibility.Visible;
                    }

                    // SelectedFrequencyTypeValue is notified so a selector bound to the number
                    // follows a change made through FrequencyType directly.
                    Notify(() => SelectedFrequencyTypeValue);
                    Notify(() => FrequencyTypeText);
                    Notify(() => Description);
                }
            }
        }

        /// <summary>
        /// Gets, sets selected frequency type value
        /// </summary>
        public int SelectedFrequencyTypeValue
        {
            get
            {
                // The getter always overwrites the stored value from m_frequencyType, so the enum
                // stays the only source of truth and the setter's equality check compares against
                // the current frequency.
                m_selectedFrequencyTypeValue = (int)m_frequencyType;
                return m_selectedFrequencyTypeValue;
            }
            set
            {
                if (m_selectedFrequencyTypeValue != value)
                {
                    m_selectedFrequencyTypeValue = value;

                    // Maps the chosen number back to a FrequencyType through the member list;
                    // Single throws if no member or more than one member has that value. The
                    // FrequencyType setter then refreshes visibility, FrequencyTypeText and
                    // Description.
                    FrequencyType = (FrequencyType)m_frequencyTypeList.Single(i => (int)i.Value == m_selectedFrequencyTypeValue).Value;

                    Notify(() => SelectedFrequencyTypeValue);
                }
            }
        }

        /// <summary>
        /// Gets, sets daily or weekly frequency type visibility state
        /// </summary>
        public Visibility FrequencyTypeDailyWeeklyVisibility
        {
            get
            {
                return m_frequencyTypeDailyWeeklyVisibility;
            }
            set
            {
                m_frequencyTypeDailyWeeklyVisibility = value;

                Notify(() => FrequencyTypeDailyWeeklyVisibility);
            }
        }

        /// <summary>
        /// Gets, sets weekly frequency type visibility state
        /// </summary>
        public Visibility FrequencyTypeWeeklyVisibility
        {
            get
            {
                return m_frequencyTypeWeeklyVisibility;
            }
            set
            {
                m_frequencyTypeWeeklyVisibility = value;

                Notify(() => FrequencyTypeWeeklyVisibility);
            }
        }

        /// <summary>
        /// Gets, sets monthly frequency type visibility state
        /// </summary>
        public Visibility FrequencyTypeMonthlyVisibility
        {
            get
            {
                return m_frequencyTypeMonthlyVisibility;
            }
            set
            {
                m_frequencyTypeMonthlyVisibility = value;

                Notify(() => FrequencyTypeMonthlyVisibility);
            }
        }

        /// <summary>
        /// List of available frequency types
        /// </summary>
        public IEnumerable<EnumMemberViewModel> FrequencyTypeList
        {
            get
            {
                return m_frequencyTypeList;
            }
            set
            {
                m_frequencyTypeList = value;
            }
        }

        /// <summary>
        /// Gets, sets frequency type name
        /// </summary>
        public string FrequencyTypeText
        {
            get
            {
                if (m_frequencyType == FrequencyType.Daily)
                    return GuiStrings.DayS;
                if (m_frequencyType == FrequencyType.Weekly)
                    return GuiStrings.WeekSOn;

                return GuiStrings.InMonth;
            }
        }

        /// <summary>
        /// Frequency interval
        /// </summary>
        [Range(1, 100, ErrorMessageResourceName = "FrequencyIntervalRange", ErrorMessageResourceType = typeof(GuiStrings))]
        public int FrequencyInterval
        {
            get
            {
                return m_frequencyInterval;
            }
            set
            {
                if (m_frequencyInterval != value)
                {
                    m_frequencyInterval = value;

                    Notify(() => Description);
                    Notify(() => FrequencyInterval);
                }
            }
        }

        /// <summary>
        /// Gets, sets week days
        /// </summary>
        public DaysOfWeek WeekDays
        {
            get
            {
                return m_weekDays;
            }
            set
            {
                // WeekDays toggles rather than assigns: a value already fully contained is
                // removed, otherwise it is added. Setting Monday twice leaves Monday cleared, and
                // setting None always takes the first branch and leaves the days unchanged, since
                // every value has the None flag.
                if (m_weekDays.HasFlag(value))
                    m_weekDays &= ~value;
                else
                    m_weekDays |= value;

                // Notifies even when the toggle changes nothing, because the setter has no
                // equality check.
                Notify(() => Description);
                Notify(() => WeekDays);
            }
        }

        /// <summary>
        /// Gets, sets day of the month
        /// </summary>
        [Range(1, 31, ErrorMessageResourceName = "DayOfMonthRange", ErrorMessageResourceType = typeof(GuiStrings))]
        public int DayOfMonth
        {
            get
            {
                return m_dayOfMonth;
            }
            set
            {
                if (m_dayOfMonth != value)
                {
                    m_dayOfMonth = value;

                    Notify(() => Description);
                    Notify(() => DayOfMonth);
                }
            }
        }

        /// <summary>
        /// Gets, sets start time
        /// </summary>
        public DateTimeOffset StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                if (m_startTime != value)
                {
                    m_startTime = value;

                    Notify(() => Description);
                    Notify(() => StartTime);
                }
            }
        }

        /// <summary>
        /// Gets, sets end time
        /// </summary>
        public DateTimeOffset EndTime
        {
            get
            {
                return m_endTime;
            }
            set
            {
                if (m_endTime != value)
                {
                    m_endTime = value;

                    Notify(() => Description);
                    Notify(() => EndTime);
                }
            }
        }

        /// <summary>
        /// Gets, sets start date
        /// </summary>
        public DateTimeOffset StartDate
        {
            get
            {
                return m_startDate;
            }
            set
            {
                if (m_startDate != value)
                {
                    m_startDate = value;

                    Notify(() => Description);
                    Notify(() => StartDate);
                }
            }
        }

        /// <summary>
        /// Maintenance period description
        /// </summary>
        public string Description
        {
            get
            {
                // Description is rebuilt from the fields on every read; the stored value is
                // overwritten each time, so a value given to the setter is replaced by the next
                // read.
                if (m_scheduleType == ScheduleType.OccurOnce)
                {
                    // Occur-once text uses the short date ("d") and long time ("T") patterns of
                    // the current culture for both ends of the window.
                    m_description = string.Format(GuiStrings.OccursOn0At1AndFinishesOn2At3,
                        string.Format("{0:d}", m_startDateTime),
                        string.Format("{0:T}", m_startDateTime),
                        string.Format("{0:d}", m_endDateTime),
                        string.Format("{0:T}", m_endDateTime));
                }
                else
                {
                    string intervalPart;
                    string frequencyTypeDescription = string.Empty;
                    if (m_frequencyType == FrequencyType.Daily)
                    {
                        // An interval of 1 uses the localized singular word; any other interval
                        // uses a fixed English plural, e.g. 3 gives "3 days".
                        if (m_frequencyInterval == 1)
                        {
                            intervalPart = GuiStrings.Day.ToLower();
                        }
                        else
                        {
                            intervalPart = string.Format("{0} days", m_frequencyInterval);
                        }
                    }
                    else if (m_frequencyType == FrequencyType.Monthly)
                    {
                        // Monthly ignores FrequencyInterval and always describes "every month on
                        // day N", e.g. day 15 gives the lowercased Day word followed by 15.
                        intervalPart = GuiStrings.MonthOn;
                        frequencyTypeDescription = string.Format("{0} {1}", GuiStrings.Day.ToLower(), m_dayOfMonth);
                    }
                    else
                    {
                        if (m_frequencyInterval == 1)
                        {
                            intervalPart = GuiStrings.WeekOn;
                        }
                        else
                        {
                            // As with days, an interval other than 1 gives fixed English text,
                            // e.g. 2 gives "2 weeks on".
                            intervalPart = string.Format("{0} weeks on", m_frequencyInterval);
                        }

                        // With no days chosen the day part stays empty; otherwise the flags' enum
                        // names are listed, e.g. "Monday, Friday" for two flags.
                        if(m_weekDays != DaysOfWeek.None)
                        {
                            frequencyTypeDescription = m_weekDays.ToString();
                        }
                    }

                    // Recurring text takes the date part of StartDate and only the time-of-day
                    // parts of StartTime and EndTime.
                    string startingOnPart = string.Format(GuiStrings.StartingOn0, string.Format("{0:d}", m_startDate));
                    m_description = string.Format(GuiStrings.OccursEvery01At2AndEndsAt3ScheduleWillBeUsed4,
                        intervalPart,
                        frequencyTypeDescription,
                        string.Format("{0:T}", m_startTime),
                        string.Format("{0:T}", m_endTime),
                        startingOnPart);
                }

                return m_description;
            }
            set
            {
                if (m_description != value)
                {
                    m_description = value;

                    Notify(() => Description);
                }
            }
        }

        /// <summary>
        /// Gets, sets maintenance server ID
        /// </summary>
        public Guid ServerId
        {
            get;
            set;
        }
    }
}
