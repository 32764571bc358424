using System;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Monitored database; ParentId is the Id of the server that holds it.
    /// </summary>
    public class MonitorDatabase
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public string DatabaseName { get; set; }
    }
}
