// Stands in for Telerik UI for WPF; a plain replacement of its theme settings. The stand-in controls
// keep the look of the WPF controls they are built on, so the chosen theme and palette are only kept.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    public class Windows8Palette
    {
        private static readonly Windows8Palette s_palette = new Windows8Palette();

        public static Windows8Palette Palette
        {
            get { return s_palette; }
        }

        public Color AccentColor { get; set; }

        public Color BasicColor { get; set; }
    }
}
