namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Statistics of one of the top queries of a server.
    /// </summary>
    public class MonitorQueryValue
    {
        public string LocalId { get; set; }

        public double AvgCPUTime { get; set; }

        public double AvgDuration { get; set; }

        public double AvgIO { get; set; }
    }
}
