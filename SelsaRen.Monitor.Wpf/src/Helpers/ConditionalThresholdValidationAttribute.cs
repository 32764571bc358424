/*
 * Validates a metric's alert thresholds as a group. When the validated object's TriggersAlerts
 * property is true, IsValid copies Enabled, AlertEnabled, AlertUsingBaselines, AlertOperator and
 * the three threshold values from that object into fields by reflection, then checks them. With
 * alerts on and baselines off, at least one threshold must be set, and the set thresholds must
 * rise from Low through Medium to High for '>' or fall for '<'. The two ordering helpers read only
 * the fields, so GetThresholdPropertiesValues must run before them in each call.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class ConditionalThresholdValidationAttribute : ValidationAttribute
    {
        /// <summary>
        /// These fields are a snapshot of the validated object's properties, filled by
        /// GetThresholdPropertiesValues. Each one is overwritten only when the object exposes the
        /// matching property.
        /// </summary>
        private bool m_enabled = false;
        private bool m_alertEnabled = false;
        private bool m_alertUsingBaselines = false;
        /// <summary>
        /// Holds the character read from AlertOperator. Only '&gt;' and '&lt;' trigger an ordering
        /// check; any other character makes both helpers return true.
        /// </summary>
        private char m_alertOperator;

        private double? m_alertThresholdValueLow = null;
        private double? m_alertThresholdValueMedium = null;
        private double? m_alertThresholdValueHigh = null;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The validated type must expose TriggersAlerts, because GetProperty returns null for
            // a missing property and GetValue is called on the result without a check.
            PropertyInfo triggersAlertsPropertyInfo = validationContext.ObjectType.GetProperty("TriggersAlerts");
            bool triggerAlerts = Convert.ToBoolean(triggersAlertsPropertyInfo.GetValue(validationContext.ObjectInstance, null));

            if(triggerAlerts)
            {
                GetThresholdPropertiesValues(validationContext);
                // Passing the member name ties the returned error to the property that started
                // validation, so the same attribute can sit on each threshold property.
                string[] fieldsArray = new string[] { validationContext.MemberName };  

                // Check if alerts are enabled 
                if (m_enabled && m_alertEnabled)
                {
                    // With baselines on, missing thresholds are accepted. Without baselines,
                    // having Low, Medium and High all null is rejected.
                    if (!m_alertUsingBaselines && m_alertThresholdValueHigh == null
                        && m_alertThresholdValueMedium == null && m_alertThresholdValueLow == null)
                    {
                        return new ValidationResult(Properties.GuiStrings.AtLeastOneAlertThresholdVlueShouldBeDefined, fieldsArray);
                    }

                    // Check if alert thresholds are valid
                    bool greaterThanOperatorIsValid = IsAlertThresholdValidForGreaterThanOperator();
                    bool lessThanOperatorIsValid = IsAlertThresholdValidForLessThanOperator();
                    // Only the helper matching the current operator can return false; the other
                    // returns true without comparing anything.
                    if (greaterThanOperatorIsValid == false || lessThanOperatorIsValid == false)
                    {
                        return new ValidationResult(ErrorMessage, fieldsArray);
                    }
                }

                return ValidationResult.Success;
            }
            // When TriggersAlerts is false, no threshold rule applies and any value passes.
            return ValidationResult.Success;
        }

        private void GetThresholdPropertiesValues(ValidationContext validationContext)
        {
            PropertyInfo enabledProperty = validationContext.ObjectType.GetProperty("Enabled");
            if (enabledProperty != null)
            {
                m_enabled = Convert.ToBoolean(enabledProperty.GetValue(validationContext.ObjectInstance, null));
            }
            
            PropertyInfo alertEnabledPropertyInfo = validationContext.ObjectType.GetProperty("AlertEnabled");
            if (alertEnabledPropertyInfo != null)
            {
                m_alertEnabled = Convert.ToBoolean(alertEnabledPropertyInfo.GetValue(validationContext.ObjectInstance, null));
            }
            
            PropertyInfo alertUsingBaselinesPropertyInfo = validationContext.ObjectType.GetProperty("AlertUsingBaselines");
            if (alertUsingBaselinesPropertyInfo != null)
            {
                m_alertUsingBaselines = Convert.ToBoolean(alertUsingBaselinesPropertyInfo.GetValue(validationContext.ObjectInstance, null));
            }

            PropertyInfo alertOperatorPropertyInfo = validationContext.ObjectType.GetProperty("AlertOperator");
            if (alertOperatorPropertyInfo != null)
            {
                m_alertOperator = Convert.ToChar(alertOperatorPropertyInfo.GetValue(validationContext.ObjectInstance, null));
            }


            PropertyInfo alertThresholdValueLowPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueLow");
            if (alertThresholdValueLowPropertyInfo != null)
            {
                // The cast accepts a boxed double or null. A null leaves the threshold counted as
                // unset in the checks below.
                m_alertThresholdValueLow = (double?)alertThresholdValueLowPropertyInfo.GetValue(validationContext.ObjectInstance, null);
            }

            PropertyInfo alertThresholdValueMediumPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueMedium");
            if (alertThresholdValueMediumPropertyInfo != null)
            {
                m_alertThresholdValueMedium = (double?)alertThresholdValueMediumPropertyInfo.GetValue(validationContext.ObjectInstance, null);
            }

            PropertyInfo alertThresholdValueHighPropertyInfo = validationContext.ObjectType.GetProperty("AlertThresholdValueHigh");
            if (alertThresholdValueHighPropertyInfo != null)
            {
                m_alertThresholdValueHigh = (double?)alertThresholdValueHighPropertyInfo.GetValue(validationContext.ObjectInstance, null);
            }
        }

        /// <summary>
        /// For '&gt;', values must not decrease from Low to High. An unset High counts as
        /// double.MaxValue and an unset Low as double.MinValue, so a missing bound never fails a
        /// comparison. For example, Low 80 and High 70 fails because 70 &lt; 80, while Low 80 with
        /// no High passes.
        /// </summary>
        private bool IsAlertThresholdValidForGreaterThanOperator()
        {
            if(m_alertOperator == '>')
            {
                // Low, Medium and High thresholds
                if (!m_alertUsingBaselines && m_alertThresholdValueMedium == null)
                {
                    // High threshold must be greater than Low threshold
                    if (((m_alertThresholdValueHigh ?? double.MaxValue) < (m_alertThresholdValueLow ?? double.MinValue)))
                    {
                        return false;
                    }
                }
                // Low, Medium and High thresholds (including Medium)
                else if (!m_alertUsingBaselines && m_alertThresholdValueMedium != null)
                {
                    // High threshold must be greater than Medium and Low thresholds
                    if (((m_alertThresholdValueHigh ?? double.MaxValue) < m_alertThresholdValueMedium || m_alertThresholdValueMedium == null)
                        || (((m_alertThresholdValueHigh ?? double.MaxValue) < (m_alertThresholdValueLow ?? double.MinValue)))
                        || (m_alertThresholdValueMedium < (m_alertThresholdValueLow ?? double.MinValue))
                        )
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors the '&gt;' check for '&lt;', where values must not increase from Low to High.
        /// The defaults swap to MinValue for High and MaxValue for Low. Low 20 with High 10 passes,
        /// and Low 10 with High 20 fails.
        /// </summary>
        private bool IsAlertThresholdValidForLessThanOperator()
        {
            if(m_alertOperator == '<')
            {
                // Low, Medium and High thresholds
                if (!m_alertUsingBaselines && m_alertThresholdValueMedium == null)
                {
                    // High threshold must be lower than Low threshold
                    if (((m_alertThresholdValueHigh ?? double.MinValue) > (m_alertThresholdValueLow ?? double.MaxValue)))
                    {
                        return false;
                    }
                }
                // Low, Medium and High thresholds (including Medium)
                else if (!m_alertUsingBaselines && m_alertThresholdValueMedium != null)
                {
                    // High threshold must be lower than Medium and Low thresholds
                    if (((m_alertThresholdValueHigh ?? double.MinValue) > m_alertThresholdValueMedium || m_alertThresholdValueMedium == null)
                        || (((m_alertThresholdValueHigh ?? double.MinValue) > (m_alertThresholdValueLow ?? double.MaxValue)))
                        || (m_alertThresholdValueMedium > (m_alertThresholdValueLow ?? double.MaxValue))
                        )
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
