using System;
using System.ServiceModel;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Communication
{
    /// <summary>
    /// Class represents server communication inheriting BaseCommunication
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class ServerCommunication : BaseCommunication<ServerCommunication>
    {
        #region Members
        /// <summary>
        /// Host
        /// </summary>
        private ServiceHost m_selfHost;

        /// <summary>
        /// Service
        /// </summary>
        private IService m_service;
        #endregion    //Members

        #region Properties
        /// <summary>
        /// Are we connected
        /// </summary>
        public override bool Connected
        {
            get
            {
                // An opening host counts as connected, so a check made during Open already reports
                // true.
                lock (m_sync)
                    return m_selfHost != null && (m_selfHost.State == CommunicationState.Opened || m_selfHost.State == CommunicationState.Opening);
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="serverName">Server name</param>
        /// <param name="port">Port</param>
        /// <param name="service">Service</param>
        /// <returns>True if success</returns>
        public bool Initialize(string serverName, int port, IService service)
        {
            // Any failure in Start, such as a bad address or a failing Open, is logged and
            // returned as false instead of thrown; a host whose Open failed is released by Stop.
            try
            {
                // The fields are set before Start because Start reads all three.
                m_serverName = serverName;
                m_port = port;
                m_service = service;
                Start();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Stop();
                return false;
            }
        }

        /// <summary>
        /// Invoke methods
        /// </summary>
        public IService Invoke
        {
            get
            {
                return m_service;
            }
        }
        #endregion

        #region Overriden communication methods
        /// <summary>
        /// Initilaize, override
        /// </summary>
        public override void Start()
        {
            NetTcpBinding binding = GetTcpBinding();
            ErrorHandler errorHandler = new ErrorHandler();
            errorHandler.ExceptionOccured += new EventHandler<EventArgs<Exception>>(errorHandler_ExceptionOccured);
            Uri address = new Uri(SelsaRen.Monitor.Shared.ExternalInfo.GetFullId(m_serverName, m_port, "SelsaRenMonitorCommunication"));
            // Passing an instance makes this a singleton host: every client call is served by this
            // one service object.
            m_selfHost = new ServiceHost(m_service, address);
            // The same URI serves as both the base address and the endpoint address.
            m_selfHost.AddServiceEndpoint(typeof(IService), binding, address);
            m_selfHost.Faulted += new EventHandler(m_selfHost_Faulted);
            // The behavior must be added before Open, because ApplyDispatchBehavior runs during
            // Open and attaches the error handler only then.
            m_selfHost.Description.Behaviors.Add(errorHandler);
            m_selfHost.Open();
            // These handlers are attached only after Open succeeds. If Open throws, client attach
            // and detach events are not logged.
            m_service.ClientSubscribed += new EventHandler<EventArgs<string>>(m_service_ClientSubscribed);
            m_service.ClientUnscribed += new EventHandler<EventArgs<string>>(m_service_ClientUnscribed);
        }

        /// <summary>
        /// Logger
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Params</param>
        void m_service_ClientUnscribed(object sender, EventArgs<string> e)
        {
            Logger.Info("New client detached :{0}", e.Value);
        }

        /// <summary>
        /// Logger
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Params</param>
        void m_service_ClientSubscribed(object sender, EventArgs<string> e)
        {
            Logger.Info("New client attached :{0}", e.Value);
        }



        /// <summary>
        /// Error handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Params</param>
        void m_selfHost_Faulted(object sender, EventArgs e)
        {
            Logger.Info("Hosting faulted ");
        }

        /// <summary>
        /// Error handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Params</param>
        void errorHandler_ExceptionOccured(object sender, EventArgs<Exception> e)
        {
            Logger.Exception(e.Value);
        }



        /// <summary>
        /// Stop communication, override
        /// </summary>
        public override void Stop()
        {
            // This does nothing when no host was started or Stop already ran.
            if (m_selfHost != null)
            {
                // The handlers Start added are removed, so a later Start does not add them twice.
                m_service.ClientSubscribed -= new EventHandler<EventArgs<string>>(m_service_ClientSubscribed);
                m_service.ClientUnscribed -= new EventHandler<EventArgs<string>>(m_service_ClientUnscribed);
                try
                {
                    m_selfHost.Close();
                }
                catch (CommunicationException)
                {
                    // A faulted host cannot be closed, only aborted.
                    m_selfHost.Abort();
                }
                // Clearing the host makes Connected report false.
                m_selfHost = null;
            }
        }
        #endregion
    }
}
