/*
 * Supplies a copy of the current culture whose short time pattern is 12-hour with seconds and an
 * AM/PM designator.
 */
using System.Globalization;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public class DateTimeFormatCulture
    {
        /// <summary>
        /// Adjusts time format for chart
        /// </summary>
        public CultureInfo TimeFormatCulture
        {
            get
            {
                // Cloning gives a writable copy, so the current culture stays unchanged; each get
                // builds a new copy.
                CultureInfo timeFormatCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                timeFormatCulture.DateTimeFormat.ShortTimePattern = "hh:mm:ss tt";

                return timeFormatCulture;
            }
        }
    }
}
