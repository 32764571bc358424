using System.Net;
using System.Net.Sockets;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.ServiceStandIn;
using Xunit;

namespace SelsaRen.Monitor.Tests.Communication
{
    public class HostTests
    {
        [Fact]
        public void Initialize_Serves_UntilStop()
        {
            int port = StandInHost.FreePort();
            var server = new ServerCommunication();

            Assert.True(server.Initialize(StandInHost.Host, port, new MonitorService(new MonitorStore())));
            Assert.True(server.Connected);
            var client = new ClientCommunication();
            Assert.True(client.Initialize(StandInHost.Host, port));
            StandInHost.Drop(client);

            server.Stop();
            Assert.False(server.Connected);
        }

        /// <summary>
        /// The port a failed host tried is kept taken for the whole run, so that no later host is
        /// given a port the failed host may still hold on to under Mono.
        /// </summary>
        private static readonly TcpListener s_taken = new TcpListener(IPAddress.Loopback, 0);

        [Fact]
        public void Initialize_OnUnusableAddress_ReturnsFalse()
        {
            s_taken.Start();
            int port = ((IPEndPoint)s_taken.LocalEndpoint).Port;

            Assert.False(new ServerCommunication().Initialize(StandInHost.Host, port, new MonitorService(new MonitorStore())));
        }
    }
}
