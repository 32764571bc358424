/*
 * Settings for alert e-mails: To and Cc recipients, a frequency mode with a minute interval, and
 * one flag per alert severity that decides whether alerts of that severity are mailed.
 */
using System;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// E-mail notification profile, sent through the SMTP settings SmtpSettingsId.
    /// </summary>
    public class MonitorEmailProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid SmtpSettingsId { get; set; }

        public string ToAddress { get; set; }

        public string CcAddress { get; set; }

        public EmailFrequencyType EmailFrequencyType { get; set; }

        /// <summary>
        /// Interval in minutes between summary mails in the Asynchronous mode.
        /// </summary>
        public int NumberOfMinutes { get; set; }

        public bool EmailLowAlerts { get; set; }

        public bool EmailMediumAlerts { get; set; }

        public bool EmailHighAlerts { get; set; }
    }
}
