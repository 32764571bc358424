/*
 * Holds one alert email profile for editing in the WPF view: its addresses, chosen SMTP settings,
 * send frequency, summary interval and which alert levels to send. Each setter except Modified's
 * stores its value, sets Modified to true and raises change notification through Notify from the
 * NotifyPropertyChanged base. EmailFrequencyDescription is computed from the frequency, the
 * interval and the level flags, so each setter of those also notifies it. Setting
 * EmailFrequencyType rewrites the interval and level flags through their own setters, so those
 * raise their own notifications too.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// View model for email profile data for alerts
    /// </summary>
    public class EmailProfileData : NotifyPropertyChanged
    {
        /// <summary>
        /// Unique ID for the profile.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Email profile name.
        /// </summary>
        [Required(ErrorMessageResourceName = "EmailProfileNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                // Modified is set before Name is notified, so its change notice is raised first.
                Modified = true;

                Notify(() => Name);
            }
        } private string m_name;

        /// <summary>
        /// Email profile to address.
        /// </summary>
        [Required(ErrorMessageResourceName = "ToIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public string ToAddress
        {
            get { return m_toAddress; }
            set
            {
                m_toAddress = value;
                Modified = true;

                Notify(() => ToAddress);
            }
        } private string m_toAddress;

        /// <summary>
        /// Email profile cc address.
        /// </summary>
        public string CcAddress
        {
            get { return m_ccAddress; }
            set
            {
                m_ccAddress = value;
                Modified = true;

                Notify(() => CcAddress);
            }
        } private string m_ccAddress;

        /// <summary>
        /// Selected smtp settings for the email profile.
        /// </summary>
        public SmtpSettingsData SelectedSmtpSettings
        {
            get { return m_selectedSmtpSettings; }
            set
            {
                m_selectedSmtpSettings = value;
                Modified = true;

                Notify(() => SelectedSmtpSettings);
            }
        } private SmtpSettingsData m_selectedSmtpSettings;

        /// <summary>
        /// Email frequency type.
        /// </summary>
        public EmailFrequencyType EmailFrequencyType
        {
            get { return m_emailFrequencyType; }
            set
            {
                m_emailFrequencyType = value;

                //Set default values when async checkbox is checked or unchecked.
                if (value == EmailFrequencyType.Asynchronous)
                {
                    // Switching to Asynchronous always resets the interval to 60, discarding any
                    // earlier value; it goes through the property so Modified and the description
                    // notices fire.
                    NumberOfMinutes = 60;
                    //Set to true if none of the alerts types are selected.
                    if (!m_emailMediumAlerts && !m_emailLowAlerts)
                        EmailHighAlerts = true;
                }
                // Synchronous keeps only high alerts. Any frequency value other than these two
                // skips both branches and leaves the interval and flags untouched.
                if (value == EmailFrequencyType.Synchronous)
                {
                    EmailHighAlerts = true;
                    EmailMediumAlerts = false;
                    EmailLowAlerts = false;
                }

                // Modified is set after the branches, although setters called inside them have
                // already set it.
                Modified = true;

                Notify(() => EmailFrequencyType);
                // The description switches between its per-alert and summary forms with the
                // frequency, so it is re-notified here.
                Notify(() => EmailFrequencyDescription);
            }
        } private EmailFrequencyType m_emailFrequencyType;

        /// <summary>
        /// Email frequency text.
        /// </summary>
        public string EmailFrequencyDescription
        {
            get
            {
                if (EmailFrequencyType == EmailFrequencyType.Synchronous)
                {
                    // Unselected levels become null and are filtered out. For example, with high
                    // and low set, the join gives "high, low"; with none set, it gives an empty
                    // string.
                    var data = new[] { m_emailHighAlerts ? "high" : null, m_emailMediumAlerts ? "medium" : null, m_emailLowAlerts ? "low" : null };
                    var selectedValues = data.Where(i => i != null);

                    return string.Format(GuiStrings.SendAnEmailForEachAlert, string.Join(", ", selectedValues));
                }
                
                // Every frequency other than Synchronous falls through to the summary text
                // formatted with the current interval.
                return string.Format(GuiStrings.SendASummaryEmailEveryMinuteS, m_numberOfMinutes);
            }
        }

        /// <summary>
        /// Number of minutes.
        /// </summary>
        [Required(ErrorMessageResourceName = "ToIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public int NumberOfMinutes 
        {
            // The initial interval of 60 matches the value that switching to Asynchronous resets
            // it to.
            get { return m_numberOfMinutes; }
            set
            {
                m_numberOfMinutes = value;
                Modified = true;

                Notify(() => NumberOfMinutes);
                Notify(() => EmailFrequencyDescription);
            }
        } private int m_numberOfMinutes = 60;

        /// <summary>
        /// Send email high alerts.
        /// </summary>
        public bool EmailHighAlerts
        {
            // By default high and low alerts are on and medium is off.
            get { return m_emailHighAlerts; }
            set
            {
                m_emailHighAlerts = value;
                Modified = true;

                Notify(() => EmailHighAlerts);
                // The level flags only appear in the Synchronous text, but they are notified under
                // any frequency.
                Notify(() => EmailFrequencyDescription);
            }
        } private bool m_emailHighAlerts = true;

        /// <summary>
        /// Send email medium alerts.
        /// </summary>
        public bool EmailMediumAlerts
        {
            get { return m_emailMediumAlerts; }
            set
            {
                m_emailMediumAlerts = value;
                Modified = true;

                Notify(() => EmailMediumAlerts);
                Notify(() => EmailFrequencyDescription);
            }
        } private bool m_emailMediumAlerts;

        /// <summary>
        /// Send email low alerts.
        /// </summary>
        public bool EmailLowAlerts
        {
            get { return m_emailLowAlerts; }
            set
            {
                m_emailLowAlerts = value;
                Modified = true;

                Notify(() => EmailLowAlerts);
                Notify(() => EmailFrequencyDescription);
            }
        } private bool m_emailLowAlerts = true;

        /// <summary>
        /// Indicates if email profile is modified.
        /// </summary>
        public bool Modified
        {
            // Only this class's setters set this to true; nothing shown here clears it.
            get { return m_modified; }
            set
            {
                // The notice is raised on every assignment, even when the value does not change.
                m_modified = value;

                Notify(() => Modified);
            }
        } private bool m_modified;
    }
}
