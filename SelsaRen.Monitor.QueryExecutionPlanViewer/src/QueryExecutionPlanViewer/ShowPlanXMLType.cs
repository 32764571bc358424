namespace QueryExecutionPlanViewer
{
    /// <summary>
    /// Showplan format of a plan, named after the SQL Server release that writes it.
    /// </summary>
    public enum ShowPlanXMLType
    {
        ManagedShowplan05,
        ManagedShowplan08,
        ManagedShowplan08R2,
        ManagedShowplan12,
        ManagedShowplan14,
        Undefined
    }
}
