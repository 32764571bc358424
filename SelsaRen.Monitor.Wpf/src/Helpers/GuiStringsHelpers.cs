using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public static class GuiStringsHelpers
    {
        /// <summary>
        /// The GuiStrings text whose key is given (e.g. an enum member name); the key itself when
        /// GuiStrings has no such entry.
        /// </summary>
        public static string GetStringValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            return GuiStrings.ResourceManager.GetString(key, GuiStrings.Culture) ?? key;
        }
    }
}
