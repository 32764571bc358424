/*
 * Checks a report's selected time range. It reads the start and end times from the ReportViewModel
 * being validated, not from the value passed in, so the result doesn't depend on which property
 * carries the attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Validation attribute for the report start and end date
    /// </summary>
    public class ReportDateRangeValidationAttribute : ValidationAttribute
    {
        #region Methods

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            //This string array contains information about where the exception has occurred
            string[] memberNames = new string[] { validationContext.MemberName };

            // If the validated object isn't a ReportViewModel, validation fails with the same
            // one-hour message.
            ReportViewModel model = validationContext.ObjectInstance as ReportViewModel;
            if (model == null)
            {
                return new ValidationResult(GuiStrings.StartAtLeastOneHourBeforeEnd, memberNames);
            }

            // The range isn't checked while either date is unset, so it passes until both are
            // chosen.
            if (model.SelectedStartTime == null || model.SelectedEndTime == null)
            {
                return ValidationResult.Success;
            }

            TimeSpan rangeLength = model.SelectedEndTime.Value.Subtract(model.SelectedStartTime.Value);
            // For example, 09:00 to 09:59 gives 59 minutes and fails, while 09:00 to 10:00 is
            // exactly one hour and passes. An end before the start gives a negative span and also
            // fails.
            if (rangeLength < TimeSpan.FromHours(1))
            {
                return new ValidationResult(GuiStrings.StartAtLeastOneHourBeforeEnd, memberNames);
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
