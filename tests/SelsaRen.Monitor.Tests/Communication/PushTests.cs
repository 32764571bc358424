/*
 * Each test gets a changer and a listener connected from the shared StandInHost fixture. xUnit
 * builds the class anew for every test, so the constructor connects both before each test and
 * Dispose drops both after it. Changes go through the changer's Invoke and are read back from the
 * listener's events by Receive, which attaches a handler, runs the change and waits for one push.
 * A test's next change therefore starts only after the push of the one before has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Crd;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using Xunit;

namespace SelsaRen.Monitor.Tests.Communication
{
    /// <summary>
    /// A change made through one client reaches another subscribed client as a decoded event.
    /// </summary>
    public class PushTests : IClassFixture<StandInHost>, IDisposable
    {
        private readonly StandInHost m_host;
        private readonly ClientCommunication m_changer;
        private readonly ClientCommunication m_listener;

        public PushTests(StandInHost host)
        {
            m_host = host;
            m_changer = host.Connect();
            m_listener = host.Connect();
        }

        public void Dispose()
        {
            StandInHost.Drop(m_changer);
            StandInHost.Drop(m_listener);
        }

        /// <summary>
        /// Runs the change and returns what the listener's event delivered within the wait.
        /// </summary>
        private static T Receive<T>(Action<Action<T>> subscribe, Action change)
        {
            var received = new ManualResetEventSlim();
            T value = default(T);
            // The handler is attached before the change runs, so a push that arrives while the
            // change call is still returning is not missed.
            subscribe(v =>
            {
                value = v;
                received.Set();
            });
            change();
            Assert.True(received.Wait(StandInHost.Wait), "No push arrived.");
            return value;
        }

        [Fact]
        public void ServerChanges_ArePushed()
        {
            var server = new MonitorServer { Id = Guid.NewGuid(), MachineName = "SQLHOST", ServerName = "PUSH" };

            // Each lambda adapts the event's handler to the Action<T> that Receive hands out.
            var added = Receive<MonitorServer>(h => m_listener.OnServerAdded += e => h(e), () => m_changer.Invoke.AddServer(server, false));
            // Enabled is changed locally before ModifyServer so the modified push can be told
            // apart from the added one: it must carry true.
            server.Enabled = true;
            var modified = Receive<MonitorServer>(h => m_listener.OnServerModify += e => h(e), () => m_changer.Invoke.ModifyServer(server));
            var removed = Receive<MonitorServer>(h => m_listener.OnServerRemoved += e => h(e), () => m_changer.Invoke.DeleteServer(server.Id));

            Assert.Equal(server.Id, added.Id);
            Assert.Equal("SQLHOST\\PUSH", added.ServerFullName);
            Assert.Equal(server.Id, modified.Id);
            Assert.True(modified.Enabled);
            Assert.Equal(server.Id, removed.Id);
        }

        [Fact]
        public void GroupChanges_ArePushed()
        {
            var group = new MonitorGroup { Id = Guid.NewGuid(), GroupName = "Production", Enabled = true };

            var added = Receive<IEnumerable<MonitorGroup>>(h => m_listener.OnGroupAdded += e => h(e), () => m_changer.Invoke.AddGroups(new[] { group }));
            var removed = Receive<IEnumerable<MonitorGroup>>(h => m_listener.OnGroupRemoved += e => h(e), () => m_changer.Invoke.DeleteGroups(new[] { group }));

            // Assert.Single also checks that the pushed batch holds exactly the one group that was
            // sent.
            Assert.Equal("Production", Assert.Single(added).GroupName);
            Assert.Equal(group.Id, Assert.Single(removed).Id);
        }

        [Fact]
        public void AlertsAndEmailProfileChanges_ArePushed()
        {
            var alert = new MonitorAlert { ServerId = Guid.NewGuid(), MeasurementId = MeasurementGuid.SqlDeadlocks, Severity = AlertSeverity.High };
            // The alert list is packed with SerializeCompress before the call; the listener's
            // OnNewAlerts hands it back as MonitorAlert objects, which the checks below compare
            // field by field.
            var data = new List<MonitorAlert> { alert }.SerializeCompress();
            // ServiceClient wraps no NotifyClient… operation; its channel is the contract's proxy.

            var alerts = Receive<IEnumerable<MonitorAlert>>(h => m_listener.OnNewAlerts += e => h(e), () => ((IService)m_changer.Invoke.InnerChannel).NotifyClientNewAlerts(data));
            var profile = new MonitorEmailProfile { Id = Guid.NewGuid(), Name = "DBA", ToAddress = "dba@example.com" };
            // OnEmailProfileChanged carries no value, so true is only a signal and the result is
            // dropped: this step checks only that the push arrives within the wait; the three
            // empty arrays pass nothing for the other lists.
            Receive<bool>(h => m_listener.OnEmailProfileChanged += () => h(true),
                () => m_changer.Invoke.UpdateEmailProfilesAndSmtpSettings(new[] { profile }, new Guid[0], new MonitorSmtpSettings[0], new Guid[0]));

            var received = Assert.Single(alerts);
            Assert.Equal(alert.ServerId, received.ServerId);
            Assert.Equal(MeasurementGuid.SqlDeadlocks, received.MeasurementId);
            Assert.Equal(AlertSeverity.High, received.Severity);
        }
    }
}
