using System;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// One action of an alert action profile, run in OrderNumber order.
    /// </summary>
    public class MonitorAlertAction
    {
        public Guid Id { get; set; }

        public Guid ProfileId { get; set; }

        public AlertActionType ActionType { get; set; }

        public string ActionText { get; set; }

        public bool Enabled { get; set; }

        public int OrderNumber { get; set; }
    }
}
