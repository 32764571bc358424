/*
 * Parses a show-plan XML file from a path and maps its version attribute to a ShowPlanXMLType. It
 * stores that type in the process-wide Configuration.INSTANCE, so the last plan loaded decides it
 * for every reader of that setting. It then passes the parsed plan to the QueryPlanViewModel held
 * in DataContext.
 */
namespace SelsaRen.Monitor.Wpf.Views
{
    using QueryExecutionPlanViewer;
    using QueryExecutionPlanViewer.Configuration;

    public partial class QueryPlanView 
    {
        public QueryPlanView(string path)
        {
            InitializeComponent();
        
          
            // Load XMLPlan
                ShowPlanXML showPlanXml = ShowPlanXmlParser.Load(path);
            // When parsing yields nothing, the constructor stops here, so the global version
            // setting and the view model's ShowPlan stay as they were.
            if(showPlanXml == null)
            {
                return;
            }

            //Detect XMLType and SQL Server version
            Configuration.INSTANCE.SQL_SERVER_VERSION = GetVersion(showPlanXml == null ? string.Empty : showPlanXml.Version);

            (DataContext as QueryPlanViewModel).ShowPlan = showPlanXml;
        }

        /// <summary>
        /// Gets the SQL Server version
        /// </summary>
        /// <param name="version">Query plan version</param>
        /// <returns></returns>
        private ShowPlanXMLType GetVersion(string version)
        {
            // Matching is exact and ordinal, so "1.2" gives ManagedShowplan12, while "1.20", "
            // 1.2" or any unlisted version falls through to Undefined.
            if(version.Equals("1.0"))
            {
                return ShowPlanXMLType.ManagedShowplan05;
            }
            else if (version.Equals("1.02"))
            {
                return ShowPlanXMLType.ManagedShowplan08;
            }
            else if (version.Equals("1.1"))
            {
                return ShowPlanXMLType.ManagedShowplan08R2;
            }
            else if (version.Equals("1.2"))
            {
                return ShowPlanXMLType.ManagedShowplan12;
            }
            else if (version.Equals("1.3"))
            {
                return ShowPlanXMLType.ManagedShowplan14;
            }
            else
            {
                return ShowPlanXMLType.Undefined;
            }
        }
    }
}
