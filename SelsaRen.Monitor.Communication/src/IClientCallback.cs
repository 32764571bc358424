/*
 * Declares one-way WCF operations that push notifications to a client: service start and stop, new
 * measured values and alerts, server and group changes, maintenance, e-mail and action profile
 * updates, device updates and waiting task results. Because every operation is one-way, the sender
 * gets no reply or fault back.
 */
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using System.ServiceModel;

namespace SelsaRen.Monitor.Communication
{
    public interface IClientCallback
    {
        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutStoppingService();

        [OperationContract(IsOneWay = true)]
        void NotifyClientsAboutStartingService();

        [OperationContract(IsOneWay = true)]
        void NewMeasuredValues(byte[] data);

        [OperationContract(IsOneWay = true)]
        void NewAlerts(byte[] data);

        [OperationContract(IsOneWay = true)]
        void ServerChanged(byte[] data);

        [OperationContract(IsOneWay = true)]
        void GroupChanged(byte[] data);
        
        [OperationContract(IsOneWay = true)]
        void UpdatedMaintenancePeriods();

        [OperationContract(IsOneWay = true)]
        void EmailProfileChanged();

        [OperationContract(IsOneWay = true)]
        void ActionProfileChanged();

        /// <summary>
        /// Unlike the byte-array notifications above, these carry typed objects that WCF serializes
        /// itself.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdatedDevices(MonitorServer server);

        [OperationContract(IsOneWay = true)]
        void NotifyClientAboutWaitingTask(HubActionResult result);
    }
}
