using System;
using System.Reflection;
using System.ServiceModel;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Communication
{
    /// <summary>
    /// Client callback implementation
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [Serializable, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ClientCallback : IClientCallback
    {

        #region Events

        /// <summary>
        /// Notifies witch perform stopping service on the client
        /// </summary>
        public event EventHandler<EventArgs> OnStopingServiceReceivedFromServer;

        /// <summary>
        /// Notifies witch perform starting service on the client
        /// </summary>
        public event EventHandler<EventArgs> OnStartingServiceReceivedFromServer;


        /// <summary>
        /// Notifies witch perform publish new measured values on the client
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnNewMeasuredValues;


        /// <summary>
        /// Notifies witch perform publish new alerts on the client
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnNewAlerts;


        /// <summary>
        /// Notifies witch perform publish changed server resource on the client
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnServerChanged;


        /// <summary>
        /// Notifies witch perform publish changed group resource on the client
        /// </summary>
        public event EventHandler<EventArgs<byte[]>> OnGroupChanged;

        /// <summary>
        /// Notifies clients about updated maintenance periods
        /// </summary>
        public event EventHandler<EventArgs> OnUpdatedMaintenancePeriods;

        /// <summary>
        /// Notifies witch perform when any email profile changed on the client
        /// </summary>
        public event EventHandler<EventArgs> OnEmailProfileChanged;

        /// <summary>
        /// Notifies witch perform when any action profile changed on the client
        /// </summary>
        public event EventHandler<EventArgs> OnActionProfileChanged;

        /// <summary>
        /// Notifies to the client about updated devices
        /// </summary>
        public event EventHandler<EventArgs<MonitorServer>> OnUpdatedDevices;

        /// <summary>
        /// Notifies to the client about waiting task
        /// </summary>
        public event EventHandler<EventArgs<HubActionResult>> OnWaitingTask;

        #endregion


        #region Invoke methods

        /// <summary>
        /// Notifies witch perform stopping service on the client
        /// </summary>
        public void NotifyClientsAboutStoppingService()
        {
            if (OnStopingServiceReceivedFromServer != null)
            {
                OnStopingServiceReceivedFromServer(null, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies witch perform starting service on the client
        /// </summary>
        public void NotifyClientsAboutStartingService()
        {
            if (OnStartingServiceReceivedFromServer != null)
            {
                OnStartingServiceReceivedFromServer(null, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies witch perform publish new measured values on the client
        /// </summary>
        /// <param name="data"></param>
        public void NewMeasuredValues(byte[] data)
        {
            if (OnNewMeasuredValues != null)
            {
                OnNewMeasuredValues(null, new EventArgs<byte[]>(data));
            }
        }

        /// <summary>
        /// Notifies witch perform publish new alerts on the client
        /// </summary>
        /// <param name="data"></param>
        public void NewAlerts(byte[] data)
        {
            if (OnNewAlerts != null)
            {
                OnNewAlerts(null, new EventArgs<byte[]>(data));
            }
        }

        /// <summary>
        /// Notifies witch perform publish changed server resource on the client
        /// </summary>
        /// <param name="data"></param>
        public void ServerChanged(byte[] data)
        {
            if (OnServerChanged != null)
            {
                OnServerChanged(null, new EventArgs<byte[]>(data));
            }
        }

        /// <summary>
        /// Notifies witch perform publish changed group resource on the client
        /// </summary>
        /// <param name="data"></param>
        public void GroupChanged(byte[] data)
        {
            if (OnGroupChanged != null)
            {
                OnGroupChanged(null, new EventArgs<byte[]>(data));
            }
        }

        /// <summary>
        /// Notifies clients about updated maintenance periods
        /// </summary>
        public void UpdatedMaintenancePeriods()
        {
            if (OnUpdatedMaintenancePeriods != null)
            {
                OnUpdatedMaintenancePeriods(null, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies witch perform when any email profile changed on the client
        /// </summary>
        public void EmailProfileChanged()
        {
            if (OnEmailProfileChanged != null)
            {
                OnEmailProfileChanged(null, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies witch perform when any action profile changed on the client
        /// </summary>
        public void ActionProfileChanged()
        {
            if (OnActionProfileChanged != null)
            {
                OnActionProfileChanged(null, new EventArgs());
            }
        }

        /// <summary>
        /// Notifies to the client about updated devices
        /// </summary>
        public void UpdatedDevices(MonitorServer server)
        {
            if (OnUpdatedDevices != null)
            {
                OnUpdatedDevices(null, new EventArgs<MonitorServer>(server));
            }
        }

        /// <summary>
        /// Notifies to the client about waiting task
        /// </summary>
        /// <param name="result"></param>
        public void NotifyClientAboutWaitingTask(HubActionResult result)
        {
            if (OnWaitingTask != null)
            {
                OnWaitingTask(null, new EventArgs<HubActionResult>(result));
            }
        }
        #endregion

    }
}
