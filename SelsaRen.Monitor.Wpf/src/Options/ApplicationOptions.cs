namespace SelsaRen.Monitor.Wpf.Options
{
    /// <summary>
    /// The root element is named "EvvoNo", so a saved file must use that root for Load to read it
    /// back.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "EvvoNo", IsNullable = false)]
    public class ApplicationOptions
    {
        private const string OPTIONS_FILE_NAME = "Options.xml";
        /// <summary>
        /// Allows for exclusive locking
        /// </summary>
        private static object s_lockObj = new object();
        /// <summary>
        /// Stores the option values
        /// </summary>
        private static ApplicationOptions s_options;
        /// <summary>
        /// Stores the name of the serialized options file
        /// </summary>
        private static string s_fileName = string.Empty;
        /// <summary>
        /// Defines the layout options
        /// </summary>
        private LayoutOptions m_layoutOptions;

        /// <summary>
        /// Private constructor
        /// </summary>
        private ApplicationOptions()
        {
            // Built before any file is read. LayoutOptions uses whether the options file exists to
            // decide whether to start with the built-in palette.
            m_layoutOptions = new LayoutOptions();
        }

        /// <summary>
        /// Gets the instance of ApplicationOptions
        /// </summary>
        public static ApplicationOptions Instance
        {
            // Double-checked lock: the outer test skips locking once the instance exists, and the
            // inner test stops two threads that both saw null from each creating one.
            get
            {
                // Used to make the options entirely thread-safe
                // http://msdn.microsoft.com/en-us/library/ms998558.aspx
                if (s_options == null)
                {
                    lock (s_lockObj)
                    {
                        if (s_options == null)
                            s_options = new ApplicationOptions();
                    }
                }

                return s_options;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string OptionsFileName
        {
            get
            {
                // An empty name falls back to "Options.xml", so clearing the setting restores the
                // default file.
                if (s_fileName.Length == 0)
                    return OPTIONS_FILE_NAME;

                return s_fileName;
            }
            set
            {
                s_fileName = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public static string OptionsFilePath
        {
            // Ends with a separator, so callers append the file name by plain concatenation rather
            // than Path.Combine.
            get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "SelsaRen\\EvvoNo\\"); }
        }

        /// <summary>
        /// Contains all layout options
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "LayoutOptions", IsNullable = false)]
        public LayoutOptions LayoutOptions
        {
            get
            {
                return m_layoutOptions;
            }
            set
            {
                m_layoutOptions = value;
            }
        }

        /// <summary>
        /// Contains the general options (service host and port, chart and user settings)
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "GeneralOptions", IsNullable = false)]
        public GeneralOptions GeneralOptions { get; set; } = new GeneralOptions();

        /// <summary>
        /// Saves this instance into XML
        /// </summary>
        public void Save()
        {
            try
            {
                // Serializes the shared instance in s_options, not necessarily this object. Both
                // are the same only when the call comes through Instance.
                string content = OptionsSerializer.Serialize(s_options);
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // The text is parsed into a document before saving, so the file is written from
                // the document rather than from the raw string.
                xmlDoc.LoadXml(content);
                xmlDoc.Save(OptionsFilePath + OptionsFileName);
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, so callers are not told that the settings
                // were not saved.
                SelsaRen.Common.Logging.Logger.Error("Error saving options file", new object[] { ex });
            }
        }

        /// <summary>
        /// Loads configured options from XML or returns defaults
        /// </summary>
        public void Load()
        {
            // With no file, the current in-memory values are kept.
            if (!System.IO.File.Exists(OptionsFilePath + OptionsFileName))
                return;

            string content = System.IO.File.ReadAllText(OptionsFilePath + OptionsFileName);
            // This replaces the shared instance, so references taken from Instance earlier keep
            // the old object. Deserialize returns null on failure, and the next Instance access
            // then builds a fresh default object.
            s_options = OptionsSerializer.Deserialize<ApplicationOptions>(content);
        }

        /// <summary>
        /// Gets the default values of the layout options
        /// </summary>
        public void GetDefaultValues()
        {
            // The existing list object is kept because a new LayoutOptions leaves its colour list
            // null whenever the options file exists.
            System.Collections.Generic.List<System.Windows.Media.Color> chartMetricColors = m_layoutOptions.ChartMetricColorList;

            m_layoutOptions = new LayoutOptions();

            m_layoutOptions.ChartMetricColorList = chartMetricColors;
            // This overwrites the first ten entries in place, so the kept list must hold at least
            // that many colours.
            m_layoutOptions.InitializeColors();
        }
    }
}
