using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Validation attribute for the report name
    /// </summary>
    public class ReportNameValidationAttribute : ValidationAttribute
    {
        #region Methods

        /// <summary>
        /// Validation method for the report name property
        /// </summary>
        /// <param name="value">VAlue to validate</param>
        /// <returns>Returns true if the method succeed and false otherwise</returns>
        public override bool IsValid(object value)
        {
            // A value that is not a string becomes null here and fails.
            string reportValue = value as string;
            // Whitespace-only names such as "   " are rejected as well as empty ones.
            if (string.IsNullOrWhiteSpace(reportValue))
            {
                ErrorMessage = GuiStrings.ReportNameCannotBeEmpty;
                return false;
            }

            return true;
        }
        #endregion
    }
}
