namespace SelsaRen.Monitor.Wpf.Options
{
    [System.Serializable()]
    [System.Xml.Serialization.XmlRoot(ElementName = "LayoutOptions", IsNullable = false)]
    public class LayoutOptions
    {
        private System.Collections.Generic.List<System.Windows.Media.Color> m_chartMetricColorList;
        /// <summary>
        /// Defaults apply whenever a value is missing from the file, since XmlSerializer only sets
        /// the elements it finds.
        /// </summary>
        private int m_chartValuesLoadedInMinutes = 30;
        private int m_amountOfDaysToPurge = 30;
        private int m_amountOfDaysToPurgeAutomatic = 30;
        /// <summary>
        /// Sentinel for "never purged": 1 January of year 1, 01:00.
        /// </summary>
        private System.DateTime m_dateOfLastPurging = new System.DateTime(1, 1, 1, 1, 0, 0);
        private int m_servicePortNumber = 39478;
        private string m_serviceHostName = "localhost";
        private double m_chartSize = 1;
        private int m_chartFilter = 1;
        private System.Windows.Media.Color m_chartThresholdColor = System.Windows.Media.Color.FromRgb(255, 0, 0);

        /// <summary>
        /// Built-in palette of ten colours. InitializeColors copies it by index, so its length sets
        /// how many entries a colour list must have.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Media.Color> m_ColorList = new System.Collections.Generic.List<System.Windows.Media.Color>()
        {
            System.Windows.Media.Color.FromRgb(027, 157, 222),
            System.Windows.Media.Color.FromRgb(142, 196, 065),
            System.Windows.Media.Color.FromRgb(245, 151, 000),
            System.Windows.Media.Color.FromRgb(212, 223, 050),
            System.Windows.Media.Color.FromRgb(051, 153, 051),
            System.Windows.Media.Color.FromRgb(000, 171, 169),
            System.Windows.Media.Color.FromRgb(220, 091, 032),
            System.Windows.Media.Color.FromRgb(232, 188, 052),
            System.Windows.Media.Color.FromRgb(128, 128, 128),
            System.Windows.Media.Color.FromRgb(255, 134, 127)        
        };

        /// <summary>
        /// Initializes a new instance of the LayoutOptions class
        /// </summary>
        public LayoutOptions()
        {
            // When a file exists, the list is left null so the deserializer creates it from the
            // file contents instead of adding the saved colours after the palette. Without a file,
            // the list is a copy of the palette, so edits leave the palette as it is.
            if (!System.IO.File.Exists(ApplicationOptions.OptionsFilePath + ApplicationOptions.OptionsFileName))
                m_chartMetricColorList = new System.Collections.Generic.List<System.Windows.Media.Color>(m_ColorList);
        }

        /// <summary>
        /// Gets or sets charts values loaded in minutes
        /// </summary>
        public int ChartValuesLoadedInMinutes
        {
            get
            {
                return m_chartValuesLoadedInMinutes;
            }
            set
            {
                m_chartValuesLoadedInMinutes = value;
            }
        }

        /// <summary>
        /// Gets or sets amount of days to purge data
        /// </summary>
        public int AmountOfDaysToPurge
        {
            get
            {
                return m_amountOfDaysToPurge;
            }
            set
            {
                m_amountOfDaysToPurge = value;
            }
        }

        /// <summary>
        /// Gets or sets amount of days to purge data (automatic)
        /// </summary>
        public int AmountOfDaysToPurgeAutomatic
        {
            get
            {
                return m_amountOfDaysToPurgeAutomatic;
            }
            set
            {
                m_amountOfDaysToPurgeAutomatic = value;
            }
        }

        /// <summary>
        /// Gets or sets date of last purging data
        /// </summary>
        public System.DateTime DateOfLastPurging
        {
            get
            {
                return m_dateOfLastPurging;
            }
            set
            {
                m_dateOfLastPurging = value;
            }
        }

        /// <summary>
        /// Gets or sets metrics service port number
        /// </summary>
        public int ServicePortNumber
        {
            get
            {
                return m_servicePortNumber;
            }
            set
            {
                m_servicePortNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets metrics service host name
        /// </summary>
        public string ServiceHostName
        {
            get
            {
                return m_serviceHostName;
            }
            set
            {
                m_serviceHostName = value;
            }
        }

        /// <summary>
        /// Gets or sets charts size
        /// </summary>
        public double ChartSize
        {
            get
            {
                return m_chartSize;
            }
            set
            {
                m_chartSize = value;
            }
        }

        /// <summary>
        /// Gets or sets chart filter
        /// </summary>
        public int ChartFilter
        {
            get
            {
                return m_chartFilter;
            }
            set
            {
                m_chartFilter = value;
            }
        }
        

        /// <summary>
        /// Gets or sets chart threshold color
        /// </summary>
        public System.Windows.Media.Color ChartThresholdColor
        {
            get
            {
                return m_chartThresholdColor;
            }
            set
            {
                m_chartThresholdColor = value;
            }
        }
        

        /// <summary>
        /// Gets or sets metrics color array
        /// </summary>
        public System.Collections.Generic.List<System.Windows.Media.Color> ChartMetricColorList
        {
            get
            {
                return m_chartMetricColorList;
            }
            set
            {
                m_chartMetricColorList = value;
            }
        }

        /// <summary>
        /// Saved chart layout per layout name of the server and database performance views;
        /// emptied when custom metrics are added or removed
        /// </summary>
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, string> ServerPerformanceLayout { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, string>();
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, string> DatabasePerformanceLayout { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, string>();

        /// <summary>
        /// User-defined chart tabs; a hidden tab stays stored and the custom tab dialog offers it
        /// again
        /// </summary>
        public System.Collections.Generic.List<SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data.CustomTabData> CustomTabs { get; set; } = new System.Collections.Generic.List<SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data.CustomTabData>();
        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.Generic.List<SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data.CustomTabData> HiddenCustomTabs
        {
            get { return CustomTabs.FindAll(tab => tab.IsTabHidden); }
        }

        /// <summary>
        /// Whether baselines are shown: per alert chart, per monitor chart pane, per overview chart
        /// (chart key to shown) and for all charts of a server (server id to shown)
        /// </summary>
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool> AlertChartBaselines { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool>();
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool> MonitorChartBaselines { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool>();
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool> OverviewChartBaselines { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool>();
        public SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool> AreAllBaselinesShown { get; set; } = new SelsaRen.Monitor.Wpf.Helpers.SerializableDictionary<string, bool>();

        /// <summary>
        /// Initializes a collor options
        /// </summary>
        public void InitializeColors()
        {
            // Precondition: m_chartMetricColorList is non-null and has at least m_ColorList.Count
            // entries. Any extra entries beyond that are left unchanged.
            for (int i = 0; i < m_ColorList.Count; i++)
            {
                m_chartMetricColorList[i] = m_ColorList[i];
            }
        }
    }
}
