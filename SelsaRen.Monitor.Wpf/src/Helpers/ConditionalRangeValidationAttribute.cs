using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class ConditionalRangeValidationAttribute : ValidationAttribute
    {
        #region Methods

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The validated object must declare a "TriggersAlerts" property, because it is read by
            // reflection.
            PropertyInfo TriggersAlertsProperty =
                validationContext.ObjectType.GetProperty("TriggersAlerts");
            //ConsecutiveViolationsCount property is used only for the alerts, so it doesn't need to be set if alerts aren't selected
            bool triggersAlerts = Convert.ToBoolean(TriggersAlertsProperty.GetValue(validationContext.ObjectInstance, null));

            // When alerts are off, any value passes, including null.
            if (triggersAlerts)
            {
                //This string array contains information about where the exception has occurred
                string[] memberNames = new[] { validationContext.MemberName };

                // With alerts on, a value is required.
                if (value == null)
                {
                    return new ValidationResult(this.ErrorMessage, memberNames);
                }

                // The value must be a boxed long. Zero and negative counts are rejected, so the
                // accepted range is 1 and up.
                if ((long)value < 1 || (long)value > long.MaxValue)
                {
                    return new ValidationResult(this.ErrorMessage, memberNames);
                }
                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
