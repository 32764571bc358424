using Microsoft.AspNet.SignalR.Client;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Communication
{
    /// <summary>
    /// Hub proxies shared by the view models, on one connection to the located service.
    /// </summary>
    public class ClientCommunicationManager
    {
        private static readonly object s_sync = new object();
        private static ClientCommunicationManager s_manager;
        private readonly HubConnection m_connection;

        private ClientCommunicationManager()
        {
            m_connection = MonitorViewModelBase.GetNewHubConnection();
            MeasuredValueHub = m_connection.CreateHubProxy("MeasuredValueHub");
            m_connection.Start().Wait();
        }

        /// <summary>
        /// The shared manager; a lost or never started connection is opened again on the next use.
        /// </summary>
        public static ClientCommunicationManager Manager
        {
            get
            {
                lock (s_sync)
                {
                    if (s_manager == null || s_manager.m_connection.State == ConnectionState.Disconnected)
                    {
                        s_manager = new ClientCommunicationManager();
                    }
                    return s_manager;
                }
            }
        }

        public IHubProxy MeasuredValueHub { get; private set; }
    }
}
