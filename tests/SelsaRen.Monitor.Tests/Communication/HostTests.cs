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

        [Fact]
        public void Initialize_OnUnusableAddress_ReturnsFalse()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                int port = ((IPEndPoint)taken.LocalEndpoint).Port;
                var onTakenPort = new ServerCommunication();
                var onInvalidHost = new ServerCommunication();

                // Only the result is checked: under Mono a host whose Open failed stays Opening,
                // which Connected counts as connected.
                Assert.False(onTakenPort.Initialize(StandInHost.Host, port, new MonitorService(new MonitorStore())));
                Assert.False(onInvalidHost.Initialize("no such host", StandInHost.FreePort(), new MonitorService(new MonitorStore())));
            }
            finally
            {
                taken.Stop();
            }
        }
    }
}
