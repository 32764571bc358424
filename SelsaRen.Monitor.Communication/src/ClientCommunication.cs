/*
 * Wraps a duplex WCF client that subscribes to the monitoring service and re-raises the service's
 * callbacks as typed events. Start builds a callback object whose events feed the private
 * handlers. It then opens a ServiceClient over a TCP binding with that object as the instance
 * context and subscribes under m_id, while Stop unsubscribes and closes. Each handler decompresses
 * byte-array payloads, picks an event by an action code where there is one, and logs any
 * exception. Invoke and InvokeLong return the current client under m_sync, restarting it first
 * when it is neither opened nor opening.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Communication
{
    /// <summary>
    /// Callers attach to the public events and then call Initialize. Every event is raised only
    /// when it has at least one subscriber.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ClientCommunication : BaseCommunication<ClientCommunication>
    {
        /// <summary>
        /// Used for notifications that carry no payload, such as service start and stop.
        /// </summary>
        public delegate void OnEmptyHandler();
        public event OnEmptyHandler OnStopingServiceReceivedFromServer;
        public event OnEmptyHandler OnStartingServiceReceivedFromServer;

        /// <summary>
        /// Carries the already deserialized payload of a callback to subscribers.
        /// </summary>
        public delegate void OnEventHandler<T>(T e);
        public event OnEventHandler<IEnumerable<MonitorMeasuredValue>> OnNewMeasuredValues;
        public event OnEventHandler<IEnumerable<MonitorAlert>> OnNewAlerts;
        public event OnEmptyHandler OnUpdatedMaintenancePeriods;

        /// <summary>
        /// A server-change callback raises at most one of these four, chosen by its action code.
        /// Any other code raises none of them.
        /// </summary>
        public event OnEventHandler<MonitorServer> OnServerAdded;
        public event OnEventHandler<MonitorServer> OnServerRemoved;
        public event OnEventHandler<MonitorServer> OnServerModify;
        public event OnEventHandler<MonitorServer> OnDatabasesChanged;

        /// <summary>
        /// Only the Add and Delete action codes are mapped for groups, and any other code raises
        /// nothing.
        /// </summary>
        public event OnEventHandler<IEnumerable<MonitorGroup>> OnGroupAdded;
        public event OnEventHandler<IEnumerable<MonitorGroup>> OnGroupRemoved;

        public event OnEmptyHandler OnEmailProfileChanged;
        public event OnEmptyHandler OnActionProfileChanged;
        public event OnEventHandler<MonitorServer> OnUpdatedDevices;

        /// <summary>
        /// The HubActionResult is passed on exactly as the callback delivered it, with no
        /// decompression step.
        /// </summary>
        public event OnEventHandler<HubActionResult> OnWaitingTask;
        

        public ClientCommunication() { }

        /// <summary>
        /// Builds a new callback object on each Start and routes each of its eleven events to the
        /// matching handler below. That object becomes the instance context the service calls back
        /// into.
        /// </summary>
        private ClientCallback CreateClient()
        {
            ClientCallback consumer = new ClientCallback();
            consumer.OnNewMeasuredValues += new EventHandler<EventArgs<byte[]>>(consumer_OnNewMeasuredValues);
            consumer.OnStartingServiceReceivedFromServer += new EventHandler<System.EventArgs>(consumer_OnStartingServiceReceivedFromServer);
            consumer.OnStopingServiceReceivedFromServer += new EventHandler<System.EventArgs>(consumer_OnStopingServiceReceivedFromServer);
            consumer.OnNewAlerts += new EventHandler<EventArgs<byte[]>>(consumer_OnNewAlerts);
            consumer.OnServerChanged += new EventHandler<EventArgs<byte[]>>(consumer_OnServerChanged);
            consumer.OnGroupChanged += new EventHandler<EventArgs<byte[]>>(consumer_OnGroupChanged);
            consumer.OnUpdatedMaintenancePeriods += new EventHandler<EventArgs>(consumer_OnUpdatedMaintenancePeriods);
            consumer.OnEmailProfileChanged += new EventHandler<EventArgs>(consumer_OnEmailProfileChanged);
            consumer.OnActionProfileChanged += new EventHandler<EventArgs>(consumer_OnActionProfileChanged); 
            consumer.OnUpdatedDevices += new EventHandler<EventArgs<MonitorServer>>(consumer_OnUpdatedDevices);
            consumer.OnWaitingTask += new EventHandler<EventArgs<HubActionResult>>(consumer_OnWaitingTask);
            return consumer;
        }

        /// <summary>
        /// Like every handler below, an exception thrown by a subscriber is logged here rather than
        /// propagated back into the callback object.
        /// </summary>
        void consumer_OnWaitingTask(object sender, EventArgs<HubActionResult> e)
        {
            try
            {
                if (OnWaitingTask != null)
                    OnWaitingTask(e.Value);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnEmailProfileChanged(object sender, EventArgs e)
        {
            try
            {
                if (OnEmailProfileChanged != null)
                    OnEmailProfileChanged();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnActionProfileChanged(object sender, EventArgs e)
        {
            try
            {
                if (OnActionProfileChanged != null)
                    OnActionProfileChanged();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnUpdatedDevices(object sender, EventArgs<MonitorServer> e)
        {
            try
            {
                if (OnUpdatedDevices != null)
                    OnUpdatedDevices(e.Value);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnUpdatedMaintenancePeriods(object sender, EventArgs e)
        {
            try
            {
                if (OnUpdatedMaintenancePeriods != null)
                    OnUpdatedMaintenancePeriods();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnGroupChanged(object sender, EventArgs<byte[]> e)
        {
            try
            {
                // The payload is a compressed serialized tuple of the groups and an int action
                // code. A payload that fails to decode throws, is logged, and raises no event.
                var tuple = e.Value.DeserializeCompress<Tuple<IEnumerable<MonitorGroup>, int>>();
                var groups = tuple.Item1;
                var action = tuple.Item2;

                // For example, a Delete code raises OnGroupRemoved. An Add code with no
                // OnGroupAdded subscriber falls to the Delete comparison, fails it, and raises
                // nothing.
                if (action == (int)ConfigAction.Add && OnGroupAdded != null)
                    OnGroupAdded(groups);
                else if (action == (int)ConfigAction.Delete && OnGroupRemoved != null)
                    OnGroupRemoved(groups);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
            
        }

        void consumer_OnServerChanged(object sender, EventArgs<byte[]> e)
        {
            try
            {
                // Unlike the measured-value and alert handlers, this payload is decoded before any
                // subscriber check, so a bad payload is logged even when nobody listens.
                var tuple = e.Value.DeserializeCompress<Tuple<MonitorServer, int>>(); 
                var server = tuple.Item1;
                var action = tuple.Item2;

                // The action codes differ, so a matching code whose event has no subscriber cannot
                // fall through into a different event.
                if (action == (int)ConfigAction.Add && OnServerAdded != null)
                    OnServerAdded(server);
                else if (action == (int)ConfigAction.Delete && OnServerRemoved != null)
                    OnServerRemoved(server);
                else if (action == (int)ConfigAction.Modify && OnServerModify != null)
                    OnServerModify(server);
                else if (action == (int)ConfigAction.DatabasesChanged && OnDatabasesChanged != null)
                    OnDatabasesChanged(server);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnNewAlerts(object sender, EventArgs<byte[]> e)
        {
            try
            {
                // Deserialization runs only when someone is subscribed, so an unheard alert batch
                // is never decoded.
                if (OnNewAlerts != null)
                    OnNewAlerts(e.Value.DeserializeCompress<IEnumerable<MonitorAlert>>());
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnStopingServiceReceivedFromServer(object sender, System.EventArgs e)
        {
            try
            {
                if (OnStopingServiceReceivedFromServer != null)
                    OnStopingServiceReceivedFromServer();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnStartingServiceReceivedFromServer(object sender, System.EventArgs e)
        {
            try
            {
                if (OnStartingServiceReceivedFromServer != null)
                    OnStartingServiceReceivedFromServer();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        void consumer_OnNewMeasuredValues(object sender, EventArgs<byte[]> e)
        {
            try
            {
                // As with alerts, the measured-value payload is decoded only when the event has a
                // subscriber.
                if (OnNewMeasuredValues != null)
                    OnNewMeasuredValues(e.Value.DeserializeCompress<IEnumerable<MonitorMeasuredValue>>());
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }

        /// <summary>
        /// Holds the live client. It is null before the first Start and after Stop.
        /// </summary>
        private ServiceClient m_serviceClient;

        /// <summary>
        /// Returns Connected after Start, so success means the client ended opened or opening. Any
        /// exception from Start is logged as fatal and yields false.
        /// </summary>
        public bool Initialize(string serverName, int port)
        {
            try
            {
                // Local aliases are replaced with the machine name, so "." becomes
                // Environment.MachineName. The comparison is case-sensitive, so other spellings
                // pass unchanged.
                if (serverName == "localhost" || serverName == "(local)" || serverName == ".")
                    serverName = System.Environment.MachineName;

                m_serverName = serverName;
                m_port = port;
                Start();
                return Connected;
            }
            catch (Exception ex)
            {
                Logger.Fatal("Failed to connect to the service");
                Logger.Exception(ex);
            }
            return false;
        }

        public override void Start()
        {
            Logger.Info("Client communication initializing.... Server:{0} Port:{1}", m_serverName, m_port);
            // A fresh callback object is created per start, so each new client gets its own
            // instance context.
            var consumer = CreateClient();

            NetTcpBinding binding = GetTcpBinding();
            // The endpoint string comes from ExternalInfo.GetFullId using the host, the port and a
            // fixed service name.
            var addressString = ExternalInfo.GetFullId(m_serverName, m_port, "SelsaRenMonitorCommunication");
            var address = new EndpointAddress(addressString);
            var context = new InstanceContext(consumer);
            m_serviceClient = new ServiceClient(context, binding, address);

            // Every operation that carries a data contract serializer behavior gets
            // MaxItemsInObjectGraph raised to int.MaxValue. This stops large object graphs being
            // refused by that limit, while operations without the behavior are left unchanged.
            foreach (var op in m_serviceClient.Endpoint.Contract.Operations)
            {
                var dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }

            // The subscription is registered under the current m_id. Stop and Restart must
            // therefore use the same id for the server to drop it.
            m_serviceClient.SubscribeOnServer(m_id);
        }

        /// <summary>
        /// Does nothing when no client exists, so calling it twice is harmless.
        /// </summary>
        public override void Stop()
        {
            if (m_serviceClient != null)
            {
                try
                {
                    // Unsubscribing goes before Close because it needs the channel still usable.
                    m_serviceClient.UnscribeOnServer(m_id);
                    m_serviceClient.Close();
                    m_serviceClient = null;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                    // A client that could not unsubscribe or close is aborted, so its channel is
                    // released.
                    m_serviceClient.Abort();
                    m_serviceClient = null;
                }
            }
        }

        public void Restart()
        {
            // Stop runs first so the old client is unsubscribed under its own id and closed before
            // its field is replaced. Every reconnect then takes a fresh id, so the new subscription
            // on the server is registered under a different id from the lost one.
            Stop();
            m_id = Guid.NewGuid().ToString();
            Start();
        }

        /// <summary>
        /// Only the Opened and Opening states count as connected. Created, Closing, Closed and
        /// Faulted all make Invoke and InvokeLong restart the client.
        /// </summary>
        public override bool Connected
        {
            get { return (m_serviceClient != null) && ((m_serviceClient.State == System.ServiceModel.CommunicationState.Opened) || (m_serviceClient.State == System.ServiceModel.CommunicationState.Opening)); }
        }

        /// <summary>
        /// The subscription id starts out unique per instance and is replaced on every Restart.
        /// </summary>
        string m_id = Guid.NewGuid().ToString();
        /// <summary>
        /// The lock keeps concurrent callers from restarting the same client twice. An exception
        /// thrown by Start during Restart propagates to the caller of this property.
        /// </summary>
        public ServiceClient Invoke
        {
            get
            {
                lock (m_sync)
                {
                    if (!Connected)
                    {
                        Restart();
                    }

                    return m_serviceClient;
                }
            }
        }

        /// <summary>
        /// Sets the operation timeout of the returned client to the given number of seconds, so 30
        /// gives 30000 ms. The timeout is set on the shared channel and stays in force for later
        /// Invoke calls on the same client.
        /// </summary>
        public ServiceClient InvokeLong(int seconds)
        {
            lock (m_sync)
            {
                if (!Connected)
                {
                    // After a restart the timeout is applied to the newly created client, because
                    // the previous one was replaced.
                    Restart();
                    if (m_serviceClient != null) m_serviceClient.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 0, 0, seconds * 1000);
                }
                else
                {
                    if (m_serviceClient != null) m_serviceClient.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 0, 0, seconds * 1000);
                }
                // The returned client is the same object Invoke hands out, not a separate one for
                // long calls.
                return m_serviceClient;
            }
        }
    }
}
