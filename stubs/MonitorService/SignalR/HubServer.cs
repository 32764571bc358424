// Part of the stand-in for the monitoring service: a minimal SignalR 2 server (no SignalR server
// package is served). It speaks the protocol of the SignalR 2 .NET client over HttpListener:
// negotiate, start, send, abort and the serverSentEvents transport under /signalr.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaRen.Monitor.ServiceStandIn.SignalR
{
    public sealed partial class HubServer
    {
        public static readonly HubServer Instance = new HubServer();

        private const string PathPrefix = "/signalr/";
        private const double KeepAliveTimeoutSeconds = 20;
        private const double DisconnectTimeoutSeconds = 30;
        private const double ConnectionTimeoutSeconds = 110;
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan JanitorInterval = TimeSpan.FromSeconds(10);

        private readonly object m_sync = new object();
        private readonly JsonSerializer m_serializer = new JsonSerializer();
        private readonly Dictionary<string, Type> m_hubTypes;
        private readonly ConcurrentDictionary<string, ClientConnection> m_connections =
            new ConcurrentDictionary<string, ClientConnection>(StringComparer.Ordinal);
        private readonly string m_run = Guid.NewGuid().ToString();
        private HttpListener m_listener;
        private Timer m_janitor;

        private HubServer()
        {
            // Hubs are registered by class name alone and only from this assembly; SignalR 2 also
            // honours the HubName attribute and finds hubs in other loaded assemblies.
            m_hubTypes = typeof(Hub).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Hub).IsAssignableFrom(t))
                .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Listens on http://{host}:{port}/ ("+" or "*" for every host name).</summary>
        public void Start(string host, int port)
        {
            lock (m_sync)
            {
                if (m_listener != null)
                {
                    throw new InvalidOperationException("The SignalR server is already started.");
                }
                var listener = new HttpListener();
                listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, port));
                listener.Start();
                m_listener = listener;
                m_janitor = new Timer(_ => DropIdleConnections(), null, JanitorInterval, JanitorInterval);
                Task.Run(() => AcceptLoop(listener));
            }
        }

        public void Stop()
        {
            HttpListener listener;
            lock (m_sync)
            {
                listener = m_listener;
                m_listener = null;
                m_janitor?.Dispose();
                m_janitor = null;
            }
            foreach (string connectionId in m_connections.Keys.ToList())
            {
                DropConnection(connectionId);
            }
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                    listener.Close();
                }
                catch (Exception)
                {
                    // already closed
                }
            }
        }

        /// <summary>Raised with the id of a connection that comes back from an earlier run of the server.</summary>
        public event Action<string> ConnectionReturned;

        /// <summary>Raises a client event on every connection that asked for the hub.</summary>
        public void Push(string hub, string method, params object[] args)
        {
            Send(hub, null, null, method, args);
        }

        /// <summary>Raises a client event on the connections added to a group of the hub.</summary>
        public void PushToGroup(string hub, string group, string method, params object[] args)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }
            Send(hub, group, null, method, args);
        }

        internal void Send(string hub, string group, string connectionId, string method, object[] args)
        {
            string hubName = ResolveHubName(hub);
            var message = new JObject
            {
                ["H"] = hubName,
                ["M"] = method,
                ["A"] = JArray.FromObject(args ?? new object[0], m_serializer),
            };
            string text = message.ToString(Formatting.None);
            string groupKey = group == null ? null : GroupKey(hubName, group);
            foreach (ClientConnection connection in m_connections.Values)
            {
                if (connection.HasHub(hubName)
                    && (connectionId == null || connection.ConnectionId == connectionId)
                    && (groupKey == null || connection.InGroup(groupKey)))
                {
                    connection.Enqueue(text);
                }
            }
        }

        internal void AddToGroup(string connectionId, string hub, string group)
        {
            ClientConnection connection;
            if (m_connections.TryGetValue(connectionId, out connection))
            {
                connection.AddGroup(GroupKey(ResolveHubName(hub), group));
            }
        }

        private string ResolveHubName(string hub)
        {
            Type hubType;
            return hub != null && m_hubTypes.TryGetValue(hub, out hubType) ? hubType.Name : hub;
        }

        private static string GroupKey(string hubName, string group)
        {
            return hubName.ToLowerInvariant() + "." + group;
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Task.Run(() => HandleRequest(context));
            }
        }

        private async Task HandleRequest(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (!path.StartsWith(PathPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    WriteStatus(context, 404);
                    return;
                }
                string transport = context.Request.QueryString["transport"];
                // Only serverSentEvents is accepted here: a connect or reconnect on another
                // transport gets 400, and longPolling's poll path falls through to 404, while
                // SignalR 2 serves all four transports.
                bool eventStream = string.Equals(transport, "serverSentEvents", StringComparison.OrdinalIgnoreCase);
                switch (path.Substring(PathPrefix.Length).ToLowerInvariant())
                {
                    case "negotiate":
                        WriteJson(context, Negotiate(context.Request));
                        break;
                    case "connect":
                        if (eventStream)
                        {
                            await ServeEventStream(context, OpenConnection(context.Request, true), true).ConfigureAwait(false);
                        }
                        else
                        {
                            WriteStatus(context, 400);
                        }
                        break;
                    case "reconnect":
                        if (eventStream)
                        {
                            await ServeEventStream(context, OpenConnection(context.Request, false), false).ConfigureAwait(false);
                        }
                        else
                        {
                            WriteStatus(context, 400);
                        }
                        break;
                    case "start":
                        WriteJson(context, new JObject { ["Response"] = "started" });
                        break;
                    case "send":
                        await DispatchSend(context).ConfigureAwait(false);
                        break;
                    case "abort":
                        string token = context.Request.QueryString["connectionToken"];
                        if (token != null)
                        {
                            DropConnection(token);
                        }
                        WriteStatus(context, 200);
                        break;
                    default:
                        WriteStatus(context, 404);
                        break;
                }
            }
            catch (Exception)
            {
                // the client went away or sent what this server can't read
                try
                {
                    WriteStatus(context, 400);
                }
                catch (Exception)
                {
                    // response already gone
                }
            }
        }

        private JObject Negotiate(HttpListenerRequest request)
        {
            // The token is the connection id and this run's id in plain text, and any non-empty
            // token is later accepted; SignalR 2 protects its token with the data protection
            // provider and rejects one it cannot unprotect.
            string connectionId = Guid.NewGuid().ToString();
            // TryWebSockets is always false here, while SignalR 2 returns true when its host
            // supports websockets.
            return new JObject
            {
                ["Url"] = "/signalr",
                // The token leads back to the connection and names the run of this server that gave it.
                ["ConnectionToken"] = connectionId + ":" + m_run,
                ["ConnectionId"] = connectionId,
                ["KeepAliveTimeout"] = KeepAliveTimeoutSeconds,
                ["DisconnectTimeout"] = DisconnectTimeoutSeconds,
                ["ConnectionTimeout"] = ConnectionTimeoutSeconds,
                ["TryWebSockets"] = false,
                ["ProtocolVersion"] = request.QueryString["clientProtocol"] ?? "1.5",
                ["TransportConnectTimeout"] = 5.0,
            };
        }

        /// <summary>
        /// The connection of the request's token. A connect always starts it anew; a reconnect of a
        /// connection this server does not hold (dropped, or from an earlier run) brings it back in the
        /// groups of its groups token, numbering its messages on from the client's message id.
        /// </summary>
        private ClientConnection OpenConnection(HttpListenerRequest request, bool connect)
        {
            string token = request.QueryString["connectionToken"];
            if (string.IsNullOrEmpty(token))
            {
                throw new InvalidOperationException("The connection token is missing.");
            }
            ClientConnection existing;
            if (!connect && m_connections.TryGetValue(token, out existing) && !existing.Closed)
            {
                return existing;
            }
            var hubs = new List<string>();
            string connectionData = request.QueryString["connectionData"];
            if (!string.IsNullOrEmpty(connectionData))
            {
                foreach (JObject hub in JArray.Parse(connectionData))
                {
                    hubs.Add(ResolveHubName((string)hub.GetValue("name", StringComparison.OrdinalIgnoreCase)));
                }
            }
            long lastId;
            long.TryParse(request.QueryString["messageId"], out lastId);
            // The groups token is taken as the client sends it; SignalR 2 protects the token and
            // drops it when it was not issued for that connection.
            string groupsToken = request.QueryString["groupsToken"];
            var connection = new ClientConnection(token, hubs, lastId,
                groupsToken != null ? JsonConvert.DeserializeObject<string[]>(groupsToken) : new string[0]);
            m_connections.AddOrUpdate(token, connection, (key, old) =>
            {
                old.Close();
                return connection;
            });
            if (!connect && !token.EndsWith(":" + m_run) && ConnectionReturned != null)
            {
                ConnectionReturned(token);
            }
            return connection;
        }

        private void DropConnection(string connectionId)
        {
            ClientConnection connection;
            if (m_connections.TryRemove(connectionId, out connection))
            {
                connection.Close();
            }
        }

        private void DropConnection(ClientConnection connection)
        {
            ((ICollection<KeyValuePair<string, ClientConnection>>)m_connections)
                .Remove(new KeyValuePair<string, ClientConnection>(connection.ConnectionId, connection));
            connection.Close();
        }

        private void DropIdleConnections()
        {
            // Idle connections are simply dropped without calling any hub, while SignalR 2 raises
            // the hub's OnDisconnected after the disconnect timeout.
            DateTime limit = DateTime.UtcNow.AddSeconds(-DisconnectTimeoutSeconds);
            foreach (ClientConnection connection in m_connections.Values)
            {
                if (connection.IsIdleSince(limit))
                {
                    DropConnection(connection);
                }
            }
        }

        private static long ParseCursor(HttpListenerRequest request, ClientConnection connection)
        {
            long cursor;
            return long.TryParse(request.QueryString["messageId"], out cursor) ? cursor : connection.LastId;
        }

        private static string Batch(long cursor, IEnumerable<string> messages, string groupsToken)
        {
            var text = new StringBuilder("{\"C\":\"").Append(cursor).Append("\",\"G\":").Append(JsonConvert.ToString(groupsToken)).Append(",\"M\":[");
            text.Append(string.Join(",", messages));
            return text.Append("]}").ToString();
        }

        private static void WriteJson(HttpListenerContext context, JToken body)
        {
            WriteJson(context, body.ToString(Formatting.None));
        }

        private static void WriteJson(HttpListenerContext context, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            HttpListenerResponse response = context.Response;
            response.ContentType = "application/json; charset=UTF-8";
            response.Headers["Cache-Control"] = "no-cache";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void WriteStatus(HttpListenerContext context, int status)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = 0;
            context.Response.Close();
        }

        private static async Task<string> ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }
    }
}
