/*
 * Checks that changing an EmailProfileData's frequency type also rewrites its other settings.
 * Switching to Asynchronous is expected to reset the interval to 60 minutes, turn on high alerts
 * and mark the profile modified. Switching to Synchronous is expected to keep only high alerts and
 * to describe only them.
 */
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Wpf.ViewModels;
using Xunit;

namespace SelsaRen.Monitor.Tests.Console
{
    /// <summary>
    /// An email profile sends a mail for each alert or a summary every few minutes.
    /// </summary>
    public class EmailProfileTests
    {
        [Fact]
        public void A_summary_profile_mails_every_hour_and_at_least_high_alerts()
        {
            // The interval starts at 5, so the later check for 60 shows that the type change
            // replaced the value.
            var profile = new EmailProfileData { NumberOfMinutes = 5 };

            profile.EmailFrequencyType = EmailFrequencyType.Asynchronous;

            Assert.Equal(60, profile.NumberOfMinutes);
            Assert.True(profile.EmailHighAlerts);
            Assert.True(profile.Modified);
        }

        [Fact]
        public void A_profile_mailing_each_alert_keeps_only_high_alerts()
        {
            // Low and medium alerts are turned on first, so the switch below must clear them
            // rather than leave them as they were.
            var profile = new EmailProfileData { EmailFrequencyType = EmailFrequencyType.Asynchronous, EmailLowAlerts = true, EmailMediumAlerts = true };

            profile.EmailFrequencyType = EmailFrequencyType.Synchronous;

            Assert.True(profile.EmailHighAlerts);
            Assert.False(profile.EmailMediumAlerts);
            Assert.False(profile.EmailLowAlerts);
            Assert.Contains("high", profile.EmailFrequencyDescription);
            Assert.DoesNotContain("low", profile.EmailFrequencyDescription);
        }
    }
}
