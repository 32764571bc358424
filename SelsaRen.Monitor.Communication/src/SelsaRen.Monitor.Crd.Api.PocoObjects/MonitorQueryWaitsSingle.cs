namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Wait of one wait type for a query.
    /// </summary>
    public class MonitorQueryWaitsSingle
    {
        public long WaitTime { get; set; }
    }
}
