namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Tags an alert action or custom metric query can contain, written as %Name%. The order is
    /// the order of the test values the tag dialog passes (machine, instance, database, full
    /// instance name, user name, password, severity, time, value, metric, ...).
    /// </summary>
    public enum AlertActionTag
    {
        MachineName,
        InstanceName,
        DatabaseName,
        InstanceFullName,
        UserName,
        Password,
        AlertSeverity,
        AlertTime,
        AlertValue,
        Metric,
        JobTemplateId,
        UserVariable,
        ServerId,
        Unknown
    }
}
