/*
 * Validates a chart's metric list for data annotations. A null or empty list fails with the
 * required-list message, and more than ten entries fail with the maximum message. Otherwise the
 * error message is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Validate chart list to be not empty and to have specific number of metrics in it
    /// </summary>
    class ChartMetricsListValidationAttribute : ValidationAttribute
    {
        #region Methods

        public override bool IsValid(object value)
        {
            // A null value stays null here, but a value that isn't an IEnumerable<object> throws
            // InvalidCastException.
            var collectionValue = (IEnumerable<object>)value;
            if (collectionValue == null || collectionValue.Count() == 0)
            {
                ErrorMessage = GuiStrings.ErrorChartListRequired;
                return false;
            }
            
            // For example, 10 metrics pass and 11 fail.
            if (collectionValue.Count() > 10)
            {
                ErrorMessage = GuiStrings.ErrorChartListMaximum10Metrics;
                return false;
            }

            // ErrorMessage lives on the attribute instance, so it is reset to stop an earlier
            // failure's text from lingering.
            ErrorMessage = null;
            return true;
        }
        #endregion
    }
}
