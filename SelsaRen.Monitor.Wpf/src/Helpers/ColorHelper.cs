namespace SelsaRen.Monitor.Wpf.Helpers
{
    using System.Windows.Media;

    public static class ColorHelper
    {
        /// <summary>
        /// Brightens force bar color when Hover state visual should be changed
        /// </summary>
        /// <param name="color">Default state color.</param>
        /// <param name="correctionFactor">Factor of bar color changed (values must be from -1 till 1).</param>
        /// <returns></returns>
        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = (float)color.R;
            float green = (float)color.G;
            float blue = (float)color.B;

            // A negative factor scales toward black: -0.25 turns 200 into 150; a positive one
            // moves toward 255: 0.5 turns 100 into 177.5.
            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            // The byte cast drops fractions, so 177.5 becomes 177; alpha is kept as is.
            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }
    }
}
