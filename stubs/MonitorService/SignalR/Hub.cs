// Part of the stand-in for the monitoring service: a minimal SignalR 2 server (no SignalR server
// package is served). This file holds what a hub class sees: its caller, the clients and the groups.
using System;
using System.Threading.Tasks;

namespace SelsaRen.Monitor.ServiceStandIn.SignalR
{
    /// <summary>
    /// Base class of the service's hubs. A hub is found by its class name (case-insensitive);
    /// a new instance serves each call, so a hub keeps no state of its own.
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; internal set; }

        public HubClients Clients { get; internal set; }

        public GroupManager Groups { get; internal set; }
    }

    public class HubCallerContext
    {
        internal HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }

    /// <summary>The clients of one hub, as seen from a call made by one connection.</summary>
    public class HubClients
    {
        private readonly HubServer m_server;
        private readonly string m_hubName;
        private readonly string m_connectionId;

        internal HubClients(HubServer server, string hubName, string connectionId)
        {
            m_server = server;
            m_hubName = hubName;
            m_connectionId = connectionId;
        }

        /// <summary>Every connection that asked for this hub.</summary>
        public ClientProxy All
        {
            get { return new ClientProxy(m_server, m_hubName, null, null); }
        }

        /// <summary>The connection that made the current call.</summary>
        public ClientProxy Caller
        {
            get { return new ClientProxy(m_server, m_hubName, null, m_connectionId); }
        }

        /// <summary>The connections added to the group of this hub.</summary>
        public ClientProxy Group(string groupName)
        {
            return new ClientProxy(m_server, m_hubName, groupName, null);
        }
    }

    /// <summary>Raises a client event (the name given to the client's proxy.On) on a set of connections.</summary>
    public class ClientProxy
    {
        private readonly HubServer m_server;
        private readonly string m_hubName;
        private readonly string m_groupName;
        private readonly string m_connectionId;

        internal ClientProxy(HubServer server, string hubName, string groupName, string connectionId)
        {
            m_server = server;
            m_hubName = hubName;
            m_groupName = groupName;
            m_connectionId = connectionId;
        }

        public Task Invoke(string method, params object[] args)
        {
            m_server.Send(m_hubName, m_groupName, m_connectionId, method, args);
            return Task.CompletedTask;
        }
    }

    /// <summary>Groups of one hub; a group lives as long as its connections.</summary>
    public class GroupManager
    {
        private readonly HubServer m_server;
        private readonly string m_hubName;

        internal GroupManager(HubServer server, string hubName)
        {
            m_server = server;
            m_hubName = hubName;
        }

        public Task Add(string connectionId, string groupName)
        {
            if (connectionId == null)
            {
                throw new ArgumentNullException(nameof(connectionId));
            }
            if (groupName == null)
            {
                throw new ArgumentNullException(nameof(groupName));
            }
            m_server.AddToGroup(connectionId, m_hubName, groupName);
            return Task.CompletedTask;
        }
    }
}
