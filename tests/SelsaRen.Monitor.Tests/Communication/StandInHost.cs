using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.ServiceStandIn;
using SelsaRen.Monitor.Shared.DotNet;
using Xunit;

namespace SelsaRen.Monitor.Tests.Communication
{
    /// <summary>
    /// The service stand-in hosted in-process through the library's ServerCommunication on a free
    /// loopback port, shared by the tests of one class.
    /// </summary>
    public class StandInHost : IDisposable
    {
        public const string Host = "127.0.0.1";
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public StandInHost()
        {
            Port = FreePort();
            Service = new MonitorService(new MonitorStore());
            Server = new ServerCommunication();
            Assert.True(Server.Initialize(Host, Port, Service));
        }

        public int Port { get; private set; }

        public MonitorService Service { get; private set; }

        public ServerCommunication Server { get; private set; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Connects a new client and waits until the service has its subscription.
        /// </summary>
        public ClientCommunication Connect()
        {
            var subscribed = new ManualResetEventSlim();
            EventHandler<EventArgs<string>> onSubscribed = (s, e) => subscribed.Set();
            Service.ClientSubscribed += onSubscribed;
            try
            {
                var client = new ClientCommunication();
                Assert.True(client.Initialize(Host, Port));
                Assert.True(subscribed.Wait(Wait), "The service did not see the subscription.");
                return client;
            }
            finally
            {
                Service.ClientSubscribed -= onSubscribed;
            }
        }

        /// <summary>
        /// Ends a client without Close, which under Mono waits for the whole close timeout.
        /// </summary>
        public static void Drop(ClientCommunication client)
        {
            if (client != null && client.Connected)
                client.Invoke.Abort();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
