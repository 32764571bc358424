using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.IO;
using System.Xml.Serialization;
namespace SelsaRen.Monitor.Wpf.Options
{
  /// <summary>
  /// Defines the general options 
  /// </summary>
  [Serializable]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  [XmlRoot(ElementName = "GeneralOptions", IsNullable = false)]
  public class GeneralOptions
  {
    /// <summary>
    /// Defaults below apply when no options file exists or a value is missing from it.
    /// </summary>
    private int m_chartValuesLoadedInMinutes = 30;
    private int m_chartMaximumNumberOfSeries = 10;
    private int m_amountOfDaysToPurge = 30;
    private int m_servicePortNumber = 65446;
    private string m_serviceHostName = "localhost";
    private bool m_softwareOnlyRenderingMode;
    private List<Color> m_chartMetricColorList;
    private double m_chartSize = 1.0;
    private int m_chartFilter = 1;
    /// <summary>
    /// Left at zero unless set from saved options.
    /// </summary>
    private int m_sampling;
    private bool m_useCompression;
    private Color m_chartThresholdColor = Color.FromRgb(255,0,0);
    private Color m_chartBaselineColor = Color.FromRgb(149,179,215);
    private List<Color> m_ColorList = new List<Color>()
                                      {
                                        Color.FromRgb(43, 87, 154),
                                        Color.FromRgb(155, 187, 89),
                                        Color.FromRgb(247, 150, 70),
                                        Color.FromRgb(192, 80, 77),
                                        Color.FromRgb(75, 172, 198),
                                        Color.FromRgb(195, 214, 155),
                                        Color.FromRgb(128, 100, 162),
                                        Color.FromRgb(250, 192, 143),
                                        Color.FromRgb(127, 127, 127),
                                        Color.FromRgb(217, 150, 148)
                                      };
    private bool m_enableAnimation = true;
    /// <summary>
    /// MinValue serves as the unset date.
    /// </summary>
    private DateTime m_historyDate = DateTime.MinValue;
    private List<string> m_localUsers = new List<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralOptions"/> class.
    /// </summary>
    public GeneralOptions()
    {         
        // Only a first run with no saved options file gets the default palette; otherwise the list
        // stays null until the XML deserializer fills it.
        if (!File.Exists(ApplicationOptions.OptionsFilePath + ApplicationOptions.OptionsFileName))
        {
            // Shares the same list instance as m_ColorList, so edits through ChartMetricColorList
            // also change the defaults.
            m_chartMetricColorList = m_ColorList;
        }
      }

    ///<summary>
    /// Use software only rendering mode
    ///</summary>
    public bool SoftwareOnlyRenderingMode
    {
      get { return m_softwareOnlyRenderingMode; }
      set { m_softwareOnlyRenderingMode = value; }
    }

    ///<summary>
    /// Metric sampling interval
    ///</summary>
    public int Sampling
    {
      get { return m_sampling; }
      set { m_sampling = value; }
    }

    ///<summary>
    /// Flag for use of data compression
    ///</summary>
    public bool UseCompression
    {
      get { return m_useCompression; }
      set { m_useCompression = value; }
    }

        /// <summary>
    /// Enable animations
    /// </summary>
    public bool EnableAnimation
    {
      get { return m_enableAnimation; }
      set { m_enableAnimation = value; }
    }

    /// <summary>
    /// Chart requested load period
    /// </summary>
    public int ChartValuesLoadedInMinutes
    {
      get { return m_chartValuesLoadedInMinutes; }
      set { m_chartValuesLoadedInMinutes = value; }
    }

    /// <summary>
    /// Chart numbers of series
    /// </summary>
    public int ChartMaximumNumberOfSeries
    {
      get { return m_chartMaximumNumberOfSeries; }
      set { m_chartMaximumNumberOfSeries = value; }
    }

    /// <summary>
    /// Amount of days to purge Alert History data
    /// </summary>
    public int AmountOfDaysToPurge
    {
      get { return m_amountOfDaysToPurge; }
      set { m_amountOfDaysToPurge = value; }
    }

    /// <summary>
    /// Port number for connecting to service
    /// </summary>
    public int ServicePortNumber
    {
      get { return m_servicePortNumber; }
      set { m_servicePortNumber = value; }
    }

    /// <summary>
    /// Host name for connecting to service
    /// </summary>
    public string ServiceHostName
    {
      get { return m_serviceHostName; }
      set { m_serviceHostName = value; }
    }

    /// <summary>
    /// Size of chart 
    /// </summary>
    public double ChartSize
    {
      get { return this.m_chartSize; }
      set { this.m_chartSize = value; }
    }

    /// <summary>
    /// Number of visible metrics
    /// </summary>
    public int ChartFilter
    {
      get { return this.m_chartFilter; }
      set { this.m_chartFilter = value; }
    }

    /// <summary>
    /// Color of the chart threshold band
    /// </summary>
    public Color ChartThresholdColor
    {
      get { return this.m_chartThresholdColor; }
      set { this.m_chartThresholdColor = value; }
    }

    /// <summary>
    /// Color of the chart baseline band
    /// </summary>
    public Color ChartBaselineColor
    {
      get { return this.m_chartBaselineColor; }
      set { this.m_chartBaselineColor = value; }
    }

    /// <summary>
    /// Color of the metric values
    /// </summary>
    public List<Color> ChartMetricColorList
    {
      get { return this.m_chartMetricColorList; }
      set { this.m_chartMetricColorList = value; }
    }

    /// <summary>
    /// Gets or sets history date
    /// </summary>
    public DateTime HistoryDate
    {
      get { return this.m_historyDate; }
      set { this.m_historyDate = value; }
    }

    /// <summary>
    /// Gets or sets local users list
    /// </summary>
    public List<string> LocalUsers
    {
        get { return this.m_localUsers; }
        set { this.m_localUsers = value; }
    }

        /// <summary>
    /// Getting default values
    /// </summary>
    public void InitializeColors()
    {
        // Overwrites by index and assumes the metric list holds at least as many entries as the
        // ten defaults; a shorter list throws ArgumentOutOfRangeException and a null list throws
        // NullReferenceException. Extra entries beyond ten are kept.
        for (int i = 0; i < m_ColorList.Count; i++)
        {
            this.m_chartMetricColorList[i] = this.m_ColorList[i];
        }
    }
  }
}
