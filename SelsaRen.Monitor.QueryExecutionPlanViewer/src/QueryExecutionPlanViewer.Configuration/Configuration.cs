namespace QueryExecutionPlanViewer.Configuration
{
    /// <summary>
    /// Settings shared by all plan windows.
    /// </summary>
    public class Configuration
    {
        public static readonly Configuration INSTANCE = new Configuration();

        /// <summary>
        /// Showplan format of the plan last opened (set by the window that opens it).
        /// </summary>
        public ShowPlanXMLType SQL_SERVER_VERSION { get; set; }
    }
}
