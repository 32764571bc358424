/*
 * Carries the SQL text of one query; it has no Id of its own.
 */
namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    public class MonitorQueryText
    {
        public string SqlText { get; set; }
    }
}
