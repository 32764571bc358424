/*
 * Validation attribute that checks a row's alert threshold settings only when both Enabled and
 * AlertEnabled are true. IsValid first reads the row's Enabled, AlertEnabled, AlertOperator and
 * three threshold values by reflection into fields. It then requires at least one threshold, and
 * for the '>' and '<' operators it requires that the thresholds be ordered for that direction.
 * Failures are reported against the member being validated, and a disabled row or disabled alert
 * passes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class ThresholdValidationAttribute : ValidationAttribute
    {
        /// <summary>
        /// Per-call copies of the validated row's values; GetThresholdPropertiesValues overwrites
        /// them at the start of each IsValid call, and the two operator checks read them.
        /// </summary>
        private bool m_enabled;
        private bool m_alertEnabled;
        private char m_alertOperator;
        private double? m_alertThresholdValueLow;
        private double? m_alertThresholdValueMedium;
        private double? m_alertThresholdValueHigh;

        /// <summary>
        /// Verify is grid row valid
        /// </summary>
        /// <param name="value">Property value on MonitorConfigUI</param>
        /// <param name="validationContext">Current data object</param>
        /// <returns>Property that is validated</returns>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Must run first, because the checks below read only the fields it fills.
            GetThresholdPropertiesValues(validationContext);
            // Naming the validated member ties any error to that member.
            string[] propertyToMark = { validationContext.MemberName };
            if (m_enabled && m_alertEnabled)
            {
                // With no threshold at all there is nothing to compare, so this case gets its own
                // message before the order checks.
                if (!m_alertThresholdValueHigh.HasValue &&
                    !m_alertThresholdValueMedium.HasValue &&
                    !m_alertThresholdValueLow.HasValue)
                {
                    return new ValidationResult(GuiStrings.AtLeastOneAlertThresholdVlueShouldBeDefined, propertyToMark);
                }

                // Each check returns true unless the operator is its own, so at most one can fail;
                // any other operator passes both, which leaves only the rule above.
                if (!IsAlertThresholdValidForGreaterThanOperator() ||
                    !IsAlertThresholdValidForLessThanOperator())
                {
                    // ErrorMessage is the text given where the attribute is applied.
                    return new ValidationResult(ErrorMessage, propertyToMark);
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Gets Thresholds details values from validation context
        /// </summary>
        /// <param name="validationContext">Validation context object</param>
        private void GetThresholdPropertiesValues(ValidationContext validationContext)
        {
            // The validated object must expose properties named Enabled, AlertEnabled,
            // AlertOperator, AlertThresholdValueLow, AlertThresholdValueMedium and
            // AlertThresholdValueHigh; the threshold values are cast to double?, so each must hold
            // a double or null.
            PropertyInfo enabledPropertyInfo = validationContext.ObjectType.GetProperty("Enabled");
            m_enabled = Convert.ToBoolean(enabledPropertyInfo.GetValue(validationContext.ObjectInstance, null));

            PropertyInfo alertEnabledPropertyInfo = validationContext.ObjectType.GetProperty("AlertEnabled");
            m_alertEnabled = Convert.ToBoolean(alertEnabledPropertyInfo.GetValue(validationContext.ObjectInstance, null));

            PropertyInfo alertOperatorPropertyInfo = validationContext.ObjectType.GetProperty("AlertOperator");
            m_alertOperator = Convert.ToChar(alertOperatorPropertyInfo.GetValue(validationContext.ObjectInstance, null));

            PropertyInfo alertThresholdValueLowPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueLow");
            m_alertThresholdValueLow = (double?)alertThresholdValueLowPropertyInfo.GetValue(validationContext.ObjectInstance, null);

            PropertyInfo alertThresholdValueMediumPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueMedium");
            m_alertThresholdValueMedium = (double?)alertThresholdValueMediumPropertyInfo.GetValue(validationContext.ObjectInstance, null);

            PropertyInfo alertThresholdValueHighPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueHigh");
            m_alertThresholdValueHigh = (double?)alertThresholdValueHighPropertyInfo.GetValue(validationContext.ObjectInstance, null);
        }

        /// <summary>
        /// Verifies is Alert Threshold Values validation for alert operator '&gt;'
        /// </summary>
        /// <returns>true if Alert Threshold values are valid for '&gt;" operator</returns>
        private bool IsAlertThresholdValidForGreaterThanOperator()
        {
            // Rising thresholds are required, High >= Medium >= Low, and equal values are allowed.
            // A missing High counts as double.MaxValue and a missing Low as double.MinValue, so a
            // comparison fails only when both of its values are present. Example: Low 50, Medium
            // 70, High 90 passes; Low 80, Medium 70 fails because Medium < Low; Low 80 with only
            // High 60 fails.
            if (m_alertOperator == '>')
            {
                if ((!m_alertThresholdValueMedium.HasValue &&
                    (m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MaxValue) <
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MinValue)) ||
                    (m_alertThresholdValueMedium.HasValue &&
                    (((m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MaxValue) <
                    (double)m_alertThresholdValueMedium) && m_alertThresholdValueMedium.HasValue ||
                    ((m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MaxValue) <
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MinValue)) ||
                    ((double)m_alertThresholdValueMedium <
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MinValue) &&
                    m_alertThresholdValueMedium.HasValue))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies is Alert Threshold Values validation for alert operator '&lt;'
        /// </summary>
        /// <returns>true if Alert Threshold values are valid for '&lt;" operator</returns>
        private bool IsAlertThresholdValidForLessThanOperator()
        {
            // Mirror of the '>' check with falling thresholds, High <= Medium <= Low. A missing
            // High counts as double.MinValue and a missing Low as double.MaxValue, so only present
            // pairs are compared. Example: High 10, Medium 20, Low 30 passes; High 25, Medium 20
            // fails because High > Medium.
            if (m_alertOperator == '<')
            {
                if ((!m_alertThresholdValueMedium.HasValue &&
                    (m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MinValue) >
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MaxValue)) ||
                    (m_alertThresholdValueMedium.HasValue &&
                    (((m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MinValue) >
                    (double)m_alertThresholdValueMedium) && m_alertThresholdValueMedium.HasValue ||
                    ((m_alertThresholdValueHigh.HasValue ? (double)m_alertThresholdValueHigh : double.MinValue) >
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MaxValue)) ||
                    ((double)m_alertThresholdValueMedium >
                    (m_alertThresholdValueLow.HasValue ? (double)m_alertThresholdValueLow : double.MaxValue) &&
                    m_alertThresholdValueMedium.HasValue))))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
