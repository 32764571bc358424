using System;
using System.Collections.Generic;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Loaders for data of a query wait row that is fetched only when needed. Query rows arrive
    /// deserialized from the service, so the client sets these hooks.
    /// </summary>
    public class LazyObject
    {
        public static Func<MonitorQueryWaits, string> LoadSqlText { get; set; }

        public static Func<MonitorQueryWaits, ICollection<MonitorQueryWaitsSingle>> LoadSingleWaits { get; set; }
    }
}
