/*
 * Named profile of alert actions; each MonitorAlertAction points to one through ProfileId.
 */
using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    public class MonitorAlertActionProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
