using System;

namespace SelsaRen.Monitor.Shared.CRD.Types
{
    public enum AlertActionType
    {
        ExecuteSQL = 0,
        ExternalProcess = 1,
        SqlServerAgent = 2
    }

    /// <summary>
    /// Database status as measured (the number is the measured value); ONLINE is 0 as in
    /// sys.databases.state.
    /// </summary>
    public enum DatabaseStatus
    {
        Online = 0,
        Warning = 1
    }

    /// <summary>
    /// Days of a weekly maintenance period; None is no day.
    /// </summary>
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }

    public enum EmailFrequencyType
    {
        /// <summary>
        /// A mail for each alert.
        /// </summary>
        Synchronous = 0,
        /// <summary>
        /// A summary mail every NumberOfMinutes.
        /// </summary>
        Asynchronous = 1
    }

    /// <summary>
    /// Recurrence of a maintenance period. Weekdays is the same value as Weekly.
    /// </summary>
    public enum FrequencyType
    {
        Daily = 0,
        Weekly = 1,
        Weekdays = Weekly,
        Monthly = 2
    }

    public enum MeasurementReturnType
    {
        SingleValueMeasurement = 0
    }

    public enum MeasurementSettings
    {
        None = 0,
        Integral = 1,
        Cumulative = 2,
        IntegralCumulative = 3,
        DetailsPerRuntime = 4
    }

    /// <summary>
    /// Kind of a monitored object. Computer is the same value as Machine, Service the same as
    /// Server.
    /// </summary>
    public enum MonitoredObjectType
    {
        Group = 0,
        Machine = 1,
        Computer = Machine,
        Server = 2,
        Service = Server,
        Database = 3,
        NetworkInterface = 4
    }

    /// <summary>
    /// Maintenance period runs once or recurs. SingleRun is the same value as OccurOnce.
    /// </summary>
    public enum ScheduleType
    {
        OccurOnce = 0,
        SingleRun = OccurOnce,
        Recurring = 1
    }

    public enum ServerAuthenticationType
    {
        Windows = 0,
        SQL = 1
    }

    /// <summary>
    /// Server availability; the measured availability value is 0 (Unavailable) or 1 (Available).
    /// </summary>
    public enum ServerAvailability
    {
        Unavailable = 0,
        Available = 1,
        Offline = 2
    }

    public enum UserRole
    {
        Administrator = 0,
        Simple = 1
    }
}
