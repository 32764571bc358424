/*
 * Checks request calls made through clients of the StandInHost fixture, which xUnit builds once
 * and shares among all tests of this class, so its service keeps whatever earlier tests stored.
 * Each test connects, calls operations through Invoke, asserts on the results, and passes the
 * client to StandInHost.Drop in a finally block so that happens even when an assertion throws.
 * Items get fresh Guids and are found by Id because other tests' items may already be in the
 * store.
 */
using System;
using System.Linq;
using System.Threading;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;
using Xunit;

namespace SelsaRen.Monitor.Tests.Communication
{
    public class CallTests : IClassFixture<StandInHost>
    {
        private readonly StandInHost m_host;

        public CallTests(StandInHost host)
        {
            m_host = host;
        }

        [Fact]
        public void AddServer_ThenGetAllServers_ReturnsIt()
        {
            var client = m_host.Connect();
            try
            {
                var server = new MonitorServer { Id = Guid.NewGuid(), MachineName = "SQLHOST", ServerName = "CALLS", Enabled = true };

                var result = client.Invoke.AddServer(server, false);
                var servers = client.Invoke.GetAllServers().ToList();

                Assert.Equal(HubActionResultCode.Success, result.ResultCode);
                // Assert.Single with a predicate demands exactly one server with this Id, not that
                // the store holds only one server.
                var stored = Assert.Single(servers, s => s.Id == server.Id);
                Assert.Equal("SQLHOST\\CALLS", stored.ServerFullName);
                Assert.True(stored.Enabled);
            }
            finally
            {
                StandInHost.Drop(client);
            }
        }

        [Fact]
        public void Reports_InsertUpdateDelete_ReachTheService()
        {
            var client = m_host.Connect();
            try
            {
                var report = new MonitorReport { Id = Guid.NewGuid(), Name = "Daily" };

                client.Invoke.InsertReport(report);
                // GetAllReports is called again for each check, so every assertion reads the
                // service's state after that step rather than the local report object.
                Assert.Contains(client.Invoke.GetAllReports(), r => r.Id == report.Id);
                report.Name = "Weekly";
                client.Invoke.UpdateReport(report);
                Assert.Equal("Weekly", client.Invoke.GetAllReports().Single(r => r.Id == report.Id).Name);
                client.Invoke.DeleteReport(report);
                Assert.DoesNotContain(client.Invoke.GetAllReports(), r => r.Id == report.Id);
            }
            finally
            {
                StandInHost.Drop(client);
            }
        }

        /// <summary>
        /// Under Mono this takes a minute: the reconnect closes the lost client first, and a duplex
        /// client's Close waits for the binding's whole close timeout, which the library leaves at
        /// its default.
        /// </summary>
        [Fact]
        public void Invoke_AfterChannelLost_ReconnectsAndSubscribesAgain()
        {
            var client = m_host.Connect();
            // The handler is attached before the abort so a subscription made during the reconnect
            // cannot be missed; it is detached in finally because the fixture's service outlives
            // this test.
            var subscribed = new ManualResetEventSlim();
            EventHandler<EventArgs<string>> onSubscribed = (s, e) => subscribed.Set();
            m_host.Service.ClientSubscribed += onSubscribed;
            try
            {
                client.Invoke.Abort();
                Assert.False(client.Connected);

                // This call on the aborted channel is what makes the client reconnect; Success and
                // Connected being true show that it did.
                var result = client.Invoke.PingService();

                Assert.Equal(HubActionResultCode.Success, result.ResultCode);
                Assert.True(client.Connected);
                // Wait returns false once StandInHost.Wait runs out, so a missing subscription
                // fails with this message instead of blocking.
                Assert.True(subscribed.Wait(StandInHost.Wait), "The reconnected client did not subscribe again.");
            }
            finally
            {
                m_host.Service.ClientSubscribed -= onSubscribed;
                StandInHost.Drop(client);
            }
        }

        [Fact]
        public void InvokeLong_SetsOperationTimeout()
        {
            var client = m_host.Connect();
            try
            {
                var serviceClient = client.InvokeLong(90);

                // The argument of InvokeLong is taken in seconds: 90 gives an operation timeout of
                // 90 seconds.
                Assert.Equal(TimeSpan.FromSeconds(90), serviceClient.InnerChannel.OperationTimeout);
            }
            finally
            {
                StandInHost.Drop(client);
            }
        }
    }
}
