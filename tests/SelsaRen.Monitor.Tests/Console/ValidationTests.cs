/*
 * Drives two console-side rules through table-driven theories. The first is the instance-name
 * attribute: a bare machine name or machine\instance passes, while a digit-only instance, an
 * over-long instance, a second backslash and free text fail. The second is an alert
 * configuration's low, medium and high thresholds, which must run in the direction of the
 * operator.
 */
using System;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Administration.Data;
using Xunit;

namespace SelsaRen.Monitor.Tests.Console
{
    /// <summary>
    /// Rules the console checks before it sends a server or a metric configuration to the service.
    /// </summary>
    public class ValidationTests
    {
        [Theory]
        [InlineData("HOST", true)]
        [InlineData(@"HOST\SQL2012", true)]
        [InlineData(@"HOST\2012", false)]
        [InlineData(@"HOST\NAME_LONGER_THAN_16", false)]
        [InlineData(@"A\B\C", false)]
        [InlineData(@"Machine name or machine name\instance name", false)]
        public void An_instance_name_is_machine_or_machine_backslash_instance(string name, bool valid)
        {
            Assert.Equal(valid, new InstanceNameValidationAttribute().IsValid(name));
        }

        /// <summary>
        /// With '&gt;' the thresholds must rise: 10, 20, 30 passes, but 10, 20, 15 fails because
        /// high is below medium, and 80, none, 50 fails because high is below low. With '&lt;' they
        /// must fall: 80, 50, 20 passes and 80, 50, 60 fails. Three missing thresholds also fail.
        /// </summary>
        [Theory]
        [InlineData('>', 10.0, 20.0, 30.0, true)]
        [InlineData('>', 10.0, 20.0, 15.0, false)]
        [InlineData('>', 80.0, null, 50.0, false)]
        [InlineData('<', 80.0, 50.0, 20.0, true)]
        [InlineData('<', 80.0, 50.0, 60.0, false)]
        [InlineData('>', null, null, null, false)]
        public void Alert_thresholds_must_follow_the_operator(char op, double? low, double? medium, double? high, bool valid)
        {
            // Caption and group name stay fixed, so only the operator and the three thresholds
            // vary between rows.
            var config = new MonitorConfigUI(new MonitorMeasurementConfig
            {
                Enabled = true,
                AlertEnabled = true,
                AlertOperator = op,
                AlertThresholdValueLow = low,
                AlertThresholdValueMedium = medium,
                AlertThresholdValueHigh = high
            }, new MonitorMeasurement { Caption = "CPU" }) { GroupName = "All" };
            // The error starts empty, so the next assertion can tell whether the check wrote a
            // message: each failing row must leave one, and each passing row none.
            string error = string.Empty;

            Assert.Equal(valid, config.HasValidAlertConfiguration(ref error));
            Assert.Equal(valid, error == string.Empty);
        }
    }
}
