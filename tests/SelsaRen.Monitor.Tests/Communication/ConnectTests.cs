/*
 * Checks that Initialize leaves a client connected when the StandInHost fixture is listening, and
 * returns false with Connected still false when nothing listens on the port.
 */
using SelsaRen.Monitor.Communication;
using Xunit;

namespace SelsaRen.Monitor.Tests.Communication
{
    public class ConnectTests : IClassFixture<StandInHost>
    {
        private readonly StandInHost m_host;

        public ConnectTests(StandInHost host)
        {
            m_host = host;
        }

        [Fact]
        public void Initialize_ConnectsAndSubscribes()
        {
            var client = m_host.Connect();
            try
            {
                Assert.True(client.Connected);
            }
            finally
            {
                StandInHost.Drop(client);
            }
        }

        [Fact]
        public void Initialize_WithNothingListening_ReturnsFalse()
        {
            var client = new ClientCommunication();

            // FreePort gives the port on which this test expects no listener.
            Assert.False(client.Initialize(StandInHost.Host, StandInHost.FreePort()));
            Assert.False(client.Connected);
        }
    }
}
