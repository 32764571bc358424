// Part of the stand-in for the monitoring service: a minimal SignalR 2 server (no SignalR server
// package is served). One client connection: its hubs, its groups and the messages not yet sent to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SelsaRen.Monitor.ServiceStandIn.SignalR
{
    internal class ClientConnection
    {
        // A client that never comes back for what is waiting keeps only the newest messages.
        private const int MaxPending = 1000;

        private readonly object m_sync = new object();
        private readonly HashSet<string> m_hubs;
        private readonly HashSet<string> m_groups;
        private readonly List<KeyValuePair<long, string>> m_pending = new List<KeyValuePair<long, string>>();
        private TaskCompletionSource<bool> m_signal = NewSignal();
        private long m_lastId;
        private int m_generation;
        private int m_activeRequests;
        private DateTime m_lastSeen = DateTime.UtcNow;

        /// <summary>
        /// A connection whose messages are numbered on from lastId, in the given groups.
        /// </summary>
        public ClientConnection(string connectionId, IEnumerable<string> hubs, long lastId, IEnumerable<string> groups)
        {
            ConnectionId = connectionId;
            m_hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
            m_lastId = lastId;
            m_groups = new HashSet<string>(groups, StringComparer.Ordinal);
        }

        public string ConnectionId { get; private set; }

        public bool Closed { get; private set; }

        public long LastId
        {
            get
            {
                lock (m_sync)
                {
                    return m_lastId;
                }
            }
        }

        public bool HasHub(string hubName)
        {
            return m_hubs.Contains(hubName);
        }

        /// <summary>The groups as the token the client keeps and sends back when it reconnects.</summary>
        public string GroupsToken
        {
            get
            {
                lock (m_sync)
                {
                    return JsonConvert.SerializeObject(m_groups);
                }
            }
        }

        /// <summary>Adds the group and wakes the waiting request, which sends the new groups token.</summary>
        public void AddGroup(string groupKey)
        {
            TaskCompletionSource<bool> signal;
            lock (m_sync)
            {
                m_groups.Add(groupKey);
                signal = m_signal;
                m_signal = NewSignal();
            }
            signal.TrySetResult(true);
        }

        public bool InGroup(string groupKey)
        {
            lock (m_sync)
            {
                return m_groups.Contains(groupKey);
            }
        }

        public void Enqueue(string message)
        {
            TaskCompletionSource<bool> signal;
            lock (m_sync)
            {
                if (Closed)
                {
                    return;
                }
                m_pending.Add(new KeyValuePair<long, string>(++m_lastId, message));
                if (m_pending.Count > MaxPending)
                {
                    m_pending.RemoveRange(0, m_pending.Count - MaxPending);
                }
                signal = m_signal;
                m_signal = NewSignal();
            }
            signal.TrySetResult(true);
        }

        /// <summary>
        /// The messages after <paramref name="cursor"/> (those up to it are dropped, the client has them);
        /// when there are none, <paramref name="wait"/> completes as soon as one comes, the connection
        /// closes or a newer request of this connection takes over.
        /// </summary>
        public List<string> TakeAfter(long cursor, out long newCursor, out Task wait)
        {
            lock (m_sync)
            {
                m_pending.RemoveAll(p => p.Key <= cursor);
                newCursor = m_pending.Count == 0 ? cursor : m_pending[m_pending.Count - 1].Key;
                wait = m_signal.Task;
                return m_pending.Select(p => p.Value).ToList();
            }
        }

        /// <summary>A transport request begins; an older one still waiting for this connection ends.</summary>
        public int BeginRequest()
        {
            TaskCompletionSource<bool> signal;
            int generation;
            lock (m_sync)
            {
                m_activeRequests++;
                generation = ++m_generation;
                signal = m_signal;
                m_signal = NewSignal();
            }
            signal.TrySetResult(true);
            return generation;
        }

        public bool IsCurrent(int generation)
        {
            lock (m_sync)
            {
                return !Closed && generation == m_generation;
            }
        }

        public void EndRequest()
        {
            lock (m_sync)
            {
                m_activeRequests--;
                m_lastSeen = DateTime.UtcNow;
            }
        }

        public bool IsIdleSince(DateTime time)
        {
            lock (m_sync)
            {
                return m_activeRequests <= 0 && m_lastSeen < time;
            }
        }

        public void Close()
        {
            TaskCompletionSource<bool> signal;
            lock (m_sync)
            {
                Closed = true;
                m_pending.Clear();
                signal = m_signal;
            }
            signal.TrySetResult(true);
        }

        private static TaskCompletionSource<bool> NewSignal()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
