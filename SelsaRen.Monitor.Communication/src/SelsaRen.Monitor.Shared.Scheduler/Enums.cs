/*
 * Categories and kinds for MonitorMeasurement.Group and Type. Every member has an explicit number,
 * so stored or serialized values stay tied to the same member when members are added.
 */
namespace SelsaRen.Monitor.Shared.Scheduler
{
    public enum MeasurementGroup
    {
        SqlServer = 0,
        SQLServerMemory = 1,
        SQLServerStatistics = 2,
        Memory = 3,
        BufferAndPaging = 4,
        Paging = 5,
        CPUAndNetworking = 6,
        Disk = 7,
        Databases = 8,
        DatabaseGeneral = 9,
        CustomMeasurements = 10
    }

    public enum MeasurementType
    {
        /// <summary>
        /// Zero, the value of an unset Type, is NotSupported.
        /// </summary>
        NotSupported = 0,
        Group = 1,
        Machine = 2,
        Server = 3,
        Database = 4,
        MonitoredServer = 5,
        MonitoredDatabase = 6,
        OS = 7,
        Performance = 8,
        SystemPerformance = 9,
        SQLServerPerformance = 10,
        DatabasePerformance = 11,
        DatabaseThread = 12,
        Gauge = 13,
        Report = 14
    }
}
