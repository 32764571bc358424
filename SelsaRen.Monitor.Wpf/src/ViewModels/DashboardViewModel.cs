/*
 * Keeps a grid of per-server rows and twelve alert counters in step with the monitoring service
 * over SignalR. The constructor adds one DashboardTableData row per server key and sets each row's
 * ONLINE/OFFLINE status. It then opens the hub connection, fills the six measurement cells of
 * every row from the unchecked alerts, and loads SQL Server versions. Later pushes arrive as hub
 * callbacks: measured values re-run the status pass, new alerts raise single cells, and a server
 * message rebuilds the dictionary and repeats the startup sequence. Every cell holds an image
 * path, and the counters are recounted from those paths after each alert pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared.Crd;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Dashboard.Data;
using SelsaRen.Common.Logging;
using Microsoft.AspNet.SignalR.Client;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Dashboard view model
    /// </summary>
    public class DashboardViewModel : MonitorViewModelBase
    {
        #region Fields

        /// <summary>
        /// Grid rows, one per server, found everywhere by ServerId. The six measurement cells hold
        /// image paths (tick, cross or a shield), and the counters below are computed by exact
        /// string comparison against those paths.
        /// </summary>
        private ThreadSafeObservableCollection<DashboardTableData> m_dashboardData;
        /// <summary>
        /// Server to databases map; its keys decide which rows exist. A null database collection
        /// counts as zero databases when a row is created.
        /// </summary>
        private Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>> m_serverDatabasesDictionary;
        /// <summary>
        /// The counters are kept as strings and read "0" until the first alert pass recounts them.
        /// Each critical counter is the number of rows whose matching cell shows the high shield.
        /// </summary>
        private string m_criticalQueueLength = "0";
        private string m_criticalMemory = "0";
        private string m_criticalDiskReadTime = "0";
        private string m_criticalDiskWriteTime = "0";
        private string m_criticalLockRequests = "0";
        private string m_criticalDeadlocks = "0";
        /// <summary>
        /// The medium counters count rows whose cell shows the medium shield. A cell at high is
        /// counted only under critical, and a cross or tick is counted in neither.
        /// </summary>
        private string m_mediumQueueLength = "0";
        private string m_mediumMemory = "0";
        private string m_mediumDiskReadTime = "0";
        private string m_mediumDiskWriteTime = "0";
        private string m_mediumLockRequests = "0";
        private string m_mediumDeadlocks = "0";

        /// <summary>
        /// One connection carries all three proxies. Cleanup stops it.
        /// </summary>
        private HubConnection m_hubConnection;
        /// <summary>
        /// These proxies are created in InitializeSignalrHubs and stay null if that method throws
        /// first. In that case the Invoke calls in GetInitialAlerts, UpdateAlertsForServer and
        /// InitializeServerVersion throw inside their try blocks and are only logged.
        /// </summary>
        private IHubProxy m_alertHubProxy;
        private IHubProxy m_serverHubProxy;
        private IHubProxy m_measuredValueHubProxy;

        #endregion

        #region Constructor

        /// <summary>
        /// Dashboard view model constructor
        /// </summary>
        /// <param name="serverDatabaseDictionary">Dictionary of monitored servers and their databases</param>
        public DashboardViewModel(Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>> serverDatabaseDictionary)
        {
            // Must be set before the calls below, because each of them walks this dictionary's
            // keys.
            ServerDatabasesDictionary = serverDatabaseDictionary;

            // The order matters. Rows must exist first, since the status pass dereferences each
            // server's row. The hubs must exist before the alert and version calls use their
            // proxies. Statuses must be set before GetInitialAlerts, which branches on a row being
            // "ONLINE". The last two calls are async void, so their work after the first await may
            // finish after the constructor returns.
            FillServersTable();
            InitializeServerStatus();
            InitializeSignalrHubs();
            GetInitialAlerts();
            InitializeServerVersion();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Dashboard data
        /// </summary>
        public ThreadSafeObservableCollection<DashboardTableData> DashboardData
        {
            get { return m_dashboardData; }
            set
            {
                // Replacing the collection only notifies bindings; the counters are not recomputed
                // here.
                m_dashboardData = value;
                RaisePropertyChanged(() => DashboardData);
            }
        }

        /// <summary>
        /// Dictionary of monitored servers and their databases
        /// </summary>
        public Dictionary<MonitorServer, ThreadSafeObservableCollection<MonitorDatabase>> ServerDatabasesDictionary
        {
            get { return m_serverDatabasesDictionary; }
            set
            {
                m_serverDatabasesDictionary = value;
                RaisePropertyChanged(() => ServerDatabasesDictionary);
            }
        }

        /// <summary>
        /// Current number of offline instances
        /// </summary>
        public string OfflineInstances
        {
            get 
            {
                // Computed on every read, with no backing field. Rows store upper-cased status, so
                // the exact "OFFLINE" match works. Example: three rows with one OFFLINE gives
                // "1/3", and no rows gives "0/0".
                int numOfOffline = DashboardData.Where(obj => obj.ServerStatus == "OFFLINE").Count();
                return numOfOffline + "/" + DashboardData.Count();
            }
        }

        /// <summary>
        /// Hight alerts
        /// </summary>
        public string CriticalQueueLength
        {
            // Like every counter below, the setter raises PropertyChanged even when the value has
            // not changed.
            get { return m_criticalQueueLength; }
            set
            {
                m_criticalQueueLength = value;
                RaisePropertyChanged(() => CriticalQueueLength);
            }
        }

        /// <summary>
        /// Critical memory alerts
        /// </summary>
        public string CriticalMemory
        {
            get { return m_criticalMemory; }
            set
            {
                m_criticalMemory = value;
                RaisePropertyChanged(() => CriticalMemory);
            }
        }

        /// <summary>
        /// Critical disk read time alerts
        /// </summary>
        public string CriticalDiskReadTime
        {
            get { return m_criticalDiskReadTime; }
            set
            {
                m_criticalDiskReadTime = value;
                RaisePropertyChanged(() => CriticalDiskReadTime);
            }
        }

        /// <summary>
        /// Critical disk write time alerts
        /// </summary>
        public string CriticalDiskWriteTime
        {
            get { return m_criticalDiskWriteTime; }
            set
            {
                m_criticalDiskWriteTime = value;
                RaisePropertyChanged(() => CriticalDiskWriteTime);
            }
        }

        /// <summary>
        /// Critical lock requests alerts
        /// </summary>
        public string CriticalLockRequests
        {
            get { return m_criticalLockRequests; }
            set
            {
                m_criticalLockRequests = value;
                RaisePropertyChanged(() => CriticalLockRequests);
            }
        }

        /// <summary>
        /// Critical deadlock alerts
        /// </summary>
        public string CriticalDeadlocks
        {
            get { return m_criticalDeadlocks; }
            set
            {
                m_criticalDeadlocks = value;
                RaisePropertyChanged(() => CriticalDeadlocks);
            }
        }

        /// <summary>
        /// Medium alerts
        /// </summary>
        public string MediumQueueLength
        {
            // The medium counters follow the same pattern as the critical ones: a string field, a
            // setter that notifies, and a recount after each alert pass.
            get { return m_mediumQueueLength; }
            set
            {
                m_mediumQueueLength = value;
                RaisePropertyChanged(() => MediumQueueLength);
            }
        }

        /// <summary>
        /// Medium memory alerts
        /// </summary>
        public string MediumMemory
        {
            get { return m_mediumMemory; }
            set
            {
                m_mediumMemory = value;
                RaisePropertyChanged(() => MediumMemory);
            }
        }

        /// <summary>
        /// Medium disk read alerts
        /// </summary>
        public string MediumDiskReadTime
        {
            get { return m_mediumDiskReadTime; }
            set
            {
                m_mediumDiskReadTime = value;
                RaisePropertyChanged(() => MediumDiskReadTime);
            }
        }

        /// <summary>
        /// Medium disk write alerts
        /// </summary>
        public string MediumDiskWriteTime
        {
            get { return m_mediumDiskWriteTime; }
            set
            {
                m_mediumDiskWriteTime = value;
                RaisePropertyChanged(() => MediumDiskWriteTime);
            }
        }

        /// <summary>
        /// Medium lock request alerts
        /// </summary>
        public string MediumLockRequests
        {
            get { return m_mediumLockRequests; }
            set
            {
                m_mediumLockRequests = value;
                RaisePropertyChanged(() => MediumLockRequests);
            }
        }

        /// <summary>
        /// Medium deadlocks alerts
        /// </summary>
        public string MediumDeadlocks
        {
            get { return m_mediumDeadlocks; }
            set
            {
                m_mediumDeadlocks = value;
                RaisePropertyChanged(() => MediumDeadlocks);
            }
        }

        #endregion

        #region MonitorViewModelBase overridden methods

        /// <summary>
        /// Override if there is any initialization logic needed to be executed.
        /// </summary>
        public override void InitializeData()
        {
            // Starts with an empty collection. Rows reappear only when FillServersTable runs
            // again.
            base.InitializeData();
            DashboardData = new ThreadSafeObservableCollection<DashboardTableData>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes server status and updates all other properties
        /// </summary>
        /// <param name="measuredValues">Measured Values</param>
        private void InitializeServerStatus(List<MonitorMeasuredValue> measuredValues = null)
        {
            // measuredValues is null when called from the constructor or the newServer handler,
            // and holds the pushed values when called from the measured-value callback. The status
            // lookup uses .Result, so the calling thread waits on each server in turn.
            try
            {
                foreach (var server in ServerDatabasesDictionary.Keys)
                {
                    var status = ViewModelLocator.Main.UpdateServerStatus(measuredValues, server).Result;
                    // The service reports availability; the dashboard words it as ONLINE or OFFLINE.
                    status = status == ServerAvailability.Available.ToString() ? "ONLINE"
                        : status == ServerAvailability.Unavailable.ToString() ? "OFFLINE" : status;

                    // A null status leaves the row's previous status and cells untouched.
                    if (status != null)
                    {
                        // If no row matches the server, FirstOrDefault returns null and reading
                        // ServerStatus throws. The catch below then logs the error, and the
                        // remaining servers are skipped.
                        var oldStatus = DashboardData.Where(obj => obj.ServerId == server.Id). FirstOrDefault().ServerStatus;

                        // && binds tighter than ||, so this is true only for an OFFLINE→ONLINE or
                        // ONLINE→OFFLINE change. A row's first status (oldStatus null) triggers
                        // nothing; its cells come from GetInitialAlerts instead. Example: the row
                        // was ONLINE, the service reports Unavailable, this maps to "OFFLINE", and
                        // the cells turn to crosses.
                        if (oldStatus == "OFFLINE" && status.ToUpper() == "ONLINE" || (status.ToUpper() == "OFFLINE" && oldStatus == "ONLINE"))
                        {
                            // Runs without being awaited, so the loop and the status write below
                            // go on at once. Its branch depends on the status passed in, not on
                            // the row.
                            UpdateAlertsForServer(server, status);
                        }

                        // Stored upper-cased because every other check compares against the
                        // upper-case literals. A status other than the two mapped ones is stored
                        // upper-cased as well.
                        DashboardData.Where(obj => obj.ServerId == server.Id).FirstOrDefault().ServerStatus = status.ToString().ToUpper();
                    }
                }

                //Update offline ratio
                RaisePropertyChanged(() => DashboardData);
                // OfflineInstances has no setter, so this notification is what refreshes it. It is
                // raised once, after all servers are processed.
                RaisePropertyChanged(() => OfflineInstances);
            }
            catch (Exception e)
            {
                Logger.Error("Error retrieving server availability details: {0}", e.Message);
            }
        }

        /// <summary>
        /// Initializes SQL Server version on server dashboard grid
        /// </summary>
        public async void InitializeServerVersion()
        {
            // Servers are queried one after another, each awaited before the next. One exception
            // stops the loop, so later servers keep their previous version.
            try
            {
                foreach (var server in ServerDatabasesDictionary.Keys)
                {
                    var value = await m_serverHubProxy.Invoke<string>("GetServerDetails", server.Id, MeasurementGuid.SqlServerVersion);
                    // A null reply keeps whatever version the row already showed.
                    if (value != null)
                    {
                        DashboardData.Where(obj => obj.ServerId == server.Id).FirstOrDefault().ServerVersion = value.ToString();
                    }
                }
                RaisePropertyChanged(() => DashboardData);
            }
            catch (Exception e)
            {
                Logger.Error("Error retrieving server availability details: {0}", e.Message);
            }
        }
        /// <summary>
        /// Updates alert for a given server
        /// </summary>
        /// <param name="server">Server to be updated</param>
        /// <param name="status">Alert's status</param>
        public async void UpdateAlertsForServer(MonitorServer server, string status)
        {
            // Fetches the unchecked alerts of every server, then filters them down to this server
            // for each of the six measurements. The fetch happens even when the server is going
            // offline.
            try
            {
                //Update dictionary for monitored measurements on offline/online status change
                var alerts = await m_alertHubProxy.Invoke<IEnumerable<MonitorAlert>>("GetAllUncheckedAlerts");
                // Compared after ToUpper, so any casing of "online" takes this branch. Every other
                // status falls to the cross branch.
                if (status.ToUpper() == "ONLINE")
                {
                    List<MonitorAlert> alertsCPU =
                       alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcSystemProcessorQueueLength).ToList();
                    List<MonitorAlert> alertsMemory =
                       alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcMemoryAvailableMBytes).ToList();
                    List<MonitorAlert> alertsLockRequest =
                       alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.SqlLockRequestsPerSec).ToList();
                    List<MonitorAlert> alertsDeadlock =
                      alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.SqlDeadlocks).ToList();
                    List<MonitorAlert> alertsDiskRead =
                       alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerRead).ToList();
                    List<MonitorAlert> alertsDiskWrite =
                      alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerWrite).ToList();

                    // Each line looks up the same row again. If the row is missing, the first
                    // lookup throws and the catch logs the error before any counter is recounted.
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().CPUQueueLength = GetAlertImage(alertsCPU);
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().AvailableMemory = GetAlertImage(alertsMemory);
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().LockRequests = GetAlertImage(alertsLockRequest);
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().Deadlocks = GetAlertImage(alertsDeadlock);
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskReadTIme = GetAlertImage(alertsDiskRead);
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskWriteTIme = GetAlertImage(alertsDiskWrite);

                    RaisePropertyChanged(() => DashboardData);
                }
                else
                {
                    //Down measurement, change alerts image 
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().CPUQueueLength = @"..\Images\Cross.png";
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().AvailableMemory = @"..\Images\Cross.png";
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().LockRequests = @"..\Images\Cross.png";
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().Deadlocks = @"..\Images\Cross.png";
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskReadTIme = @"..\Images\Cross.png";
                    DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskWriteTIme = @"..\Images\Cross.png";
                    RaisePropertyChanged(() => DashboardData);
                }

                // Recounts across all rows, not just this server. Example: CPU cells showing high,
                // medium and a cross in three rows give CriticalQueueLength "1" and
                // MediumQueueLength "1".
                CriticalQueueLength = DashboardData.Where(obj => obj.CPUQueueLength == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalLockRequests = DashboardData.Where(obj => obj.LockRequests == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalMemory = DashboardData.Where(obj => obj.AvailableMemory == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDeadlocks = DashboardData.Where(obj => obj.Deadlocks == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDiskWriteTime = DashboardData.Where(obj => obj.DiskWriteTIme == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDiskReadTime = DashboardData.Where(obj => obj.DiskReadTIme == @"..\Images\Alerts\Shield_High.png").Count().ToString();

                MediumQueueLength = DashboardData.Where(obj => obj.CPUQueueLength == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumLockRequests = DashboardData.Where(obj => obj.LockRequests == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumMemory = DashboardData.Where(obj => obj.AvailableMemory == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDeadlocks = DashboardData.Where(obj => obj.Deadlocks == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDiskReadTime = DashboardData.Where(obj => obj.DiskReadTIme == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDiskWriteTime = DashboardData.Where(obj => obj.DiskWriteTIme == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
            }
            catch (Exception e)
            {
                // Only the message is logged; cells already set before the failure keep their new
                // values.
                Logger.Error("Error while trying to get alerts in DashboardViewModel: {0}",e.Message);
            }

        }

        /// <summary>
        /// Fills server table
        /// </summary>
        public void FillServersTable()
        {
            // Rows of servers no longer in the dictionary (deleted) are removed. The keys are
            // copied first. A server that already has a row keeps its old name and database count.
            DashboardData.RemoveRange(DashboardData.Where(i => !ServerDatabasesDictionary.Keys.Any(s => s.Id == i.ServerId)), true);
            // A newly added row gets only id, name and database count. Its status, version and
            // cell images are filled by the status, version and alert passes.
            foreach (MonitorServer server in ServerDatabasesDictionary.Keys.ToList())
            {
                if (DashboardData.Where(i => i.ServerId == server.Id).Count() == 0)
                {
                    DashboardData.Add
                        (
                            new DashboardTableData
                            {
                                ServerId = server.Id,
                                ServerName = server.ServerFullName,
                                NumberOfDatabases = ServerDatabasesDictionary[server] == null ? 0 : ServerDatabasesDictionary[server].Count,
                            }
                        );
                }
            }
        }

        /// <summary>
        /// Gets all alerts and update dashboard
        /// </summary>
        public async void GetInitialAlerts()
        {
            // Recomputes every row's cells from the full list of unchecked alerts. Because of
            // that, this pass can lower a cell, which ProcessNewAlerts never does.
            try
            {

                var alerts = await m_alertHubProxy.Invoke<IEnumerable<MonitorAlert>>("GetAllUncheckedAlerts");

                foreach (MonitorServer server in ServerDatabasesDictionary.Keys)
                {
                    // Servers with no row are skipped here instead of throwing.
                    if (DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault() != null)
                    {
                        // Only an exact "ONLINE" row gets shields. A row whose status is still
                        // null, because the status pass has not set it, gets crosses.
                        if (DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().ServerStatus == "ONLINE")
                        {
                            List<MonitorAlert> alertsCPU =
                                alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcSystemProcessorQueueLength).ToList();
                            List<MonitorAlert> alertsMemory =
                                alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcMemoryAvailableMBytes).ToList();
                            List<MonitorAlert> alertsLockRequest =
                                alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.SqlLockRequestsPerSec).ToList();
                            List<MonitorAlert> alertsDeadlock =
                               alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.SqlDeadlocks).ToList();
                            List<MonitorAlert> alertsDiskRead =
                                alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerRead).ToList();
                            List<MonitorAlert> alertsDiskWrite =
                               alerts.Where(alert => alert.ServerId == server.Id && alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerWrite).ToList();

                            // Each of the six lookups returns the same row object.
                            var serverPerfCPU = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfCPU.CPUQueueLength = GetAlertImage(alertsCPU);

                            var serverPerfMemory = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfMemory.AvailableMemory = GetAlertImage(alertsMemory);

                            var serverPerfLocks = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfLocks.LockRequests = GetAlertImage(alertsLockRequest);

                            var serverPerfDeadlock = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfDeadlock.Deadlocks = GetAlertImage(alertsDeadlock);

                            var serverPerfRead = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfRead.DiskReadTIme = GetAlertImage(alertsDiskRead);

                            var serverPerfDisk = DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault();
                            serverPerfDisk.DiskWriteTIme = GetAlertImage(alertsDiskWrite);

                            RaisePropertyChanged(() => DashboardData);
                        }
                        else
                        {
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().CPUQueueLength = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().AvailableMemory = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().LockRequests = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().Deadlocks = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskReadTIme = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == server.Id).FirstOrDefault().DiskWriteTIme = @"..\Images\Cross.png";
                            RaisePropertyChanged(() => DashboardData);
                        }
                    }
                }

                // The same recount as in UpdateAlertsForServer, run once after all servers are
                // processed.
                CriticalQueueLength = DashboardData.Where(obj => obj.CPUQueueLength == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalLockRequests = DashboardData.Where(obj => obj.LockRequests == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalMemory = DashboardData.Where(obj => obj.AvailableMemory == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDeadlocks = DashboardData.Where(obj => obj.Deadlocks == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDiskWriteTime = DashboardData.Where(obj => obj.DiskWriteTIme == @"..\Images\Alerts\Shield_High.png").Count().ToString();
                CriticalDiskReadTime = DashboardData.Where(obj => obj.DiskReadTIme == @"..\Images\Alerts\Shield_High.png").Count().ToString();

                MediumQueueLength = DashboardData.Where(obj => obj.CPUQueueLength == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumLockRequests = DashboardData.Where(obj => obj.LockRequests == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumMemory = DashboardData.Where(obj => obj.AvailableMemory == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDeadlocks = DashboardData.Where(obj => obj.Deadlocks == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDiskReadTime = DashboardData.Where(obj => obj.DiskReadTIme == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
                MediumDiskWriteTime = DashboardData.Where(obj => obj.DiskWriteTIme == @"..\Images\Alerts\Shield_Medium.png").Count().ToString();
            }
            catch (Exception e)
            {
                // A failed fetch leaves every cell and counter as it was.
                Logger.Error("Error while trying to get alerts in DashboardViewModel: {0}", e.Message);
            }
        }

        /// <summary>
        /// Get alert image if at least on alert for the server exist in he list of no checked alerts
        /// </summary>
        /// <param name="alerts">List of alert</param>
        /// <returns>Image for the DashboardTableData</returns>
        public string GetAlertImage(List<MonitorAlert> alerts)
        {
            // The checks run from low to high, so a later, higher severity overwrites an earlier
            // one. An empty list, or one with none of the three severities, gives the tick.
            // Example: Low plus High gives the high shield, and Medium alone gives the medium
            // shield.
            string resultImage = @"..\Images\Tick.png";
            //Low priority measurement
            if (alerts.Where(alert => alert.Severity == AlertSeverity.Low).Count() > 0)
            {
                resultImage = @"..\Images\Alerts\Shield_Low.png";
            }
            //Medium priority measurement
            if (alerts.Where(alert => alert.Severity == AlertSeverity.Medium).Count() > 0)
            {
                resultImage = @"..\Images\Alerts\Shield_Medium.png";
            }
            //High priority measurement
            if (alerts.Where(alert => alert.Severity == AlertSeverity.High).Count() > 0)
            {
                resultImage = @"..\Images\Alerts\Shield_High.png";
            }
            return resultImage;
        }

        /// <summary>
        /// Returns the new image based on the severity of the new coming alert
        /// </summary>
        /// <param name="alert">New server alert</param>
        /// <param name="currentAlert">Currently displayed server alert</param>
        /// <returns>Image to be displayed</returns>
        public string GetAlertImage(MonitorAlert alert, string currentAlert)
        {
            // Ranks one new alert against the image already shown, so a lower severity never
            // replaces a higher shield. Example: the current image is medium and the alert is Low,
            // so medium stays. The current image is a tick or cross and the alert is Low, so it
            // becomes the low shield.
            string resultImage = string.Empty;
            //Low priority measurement
            if (alert.Severity == AlertSeverity.Low)
            {
                if (currentAlert == @"..\Images\Alerts\Shield_Medium.png" || currentAlert == @"..\Images\Alerts\Shield_High.png")
                {
                    resultImage = currentAlert;
                }
                else
                {
                    resultImage = @"..\Images\Alerts\Shield_Low.png";
                }
            }
            //Medium priority measurement
            else if (alert.Severity == AlertSeverity.Medium)
            {
                if (currentAlert == @"..\Images\Alerts\Shield_High.png")
                {
                    resultImage = currentAlert;
                }
                else
                {
                    resultImage = @"..\Images\Alerts\Shield_Medium.png";
                }
            }
            //High priority measurement
            else if (alert.Severity == AlertSeverity.High)
            {
                // High replaces whatever is shown.
                resultImage = @"..\Images\Alerts\Shield_High.png";
            }

            // A severity that matches none of the three branches returns the empty string, and the
            // caller writes it into the cell.
            return resultImage;
        }

        #endregion

        public override void Cleanup()
        {
            // The null-conditional covers a connection that was never created. The connection is
            // stopped before the base cleanup runs.
            m_hubConnection?.Stop();
            base.Cleanup();
        }

        #region Private methods

        /// <summary>
        /// Updates the dashboard with newly raised alerts
        /// </summary>
        /// <param name="newAlerts">Alert list to be processed</param>
        private void ProcessNewAlerts(List<MonitorAlert> newAlerts)
        {
            // Applies pushed alerts one at a time to the cell of the alert's measurement.
            // Non-unchecked alerts are skipped, and so are alerts for servers with no row.
            foreach (var alert in newAlerts)
            {
                //Proces only unchecked alerts
                if (alert.State == AlertState.Unchecked)
                {
                    if (DashboardData.FirstOrDefault(serverPerf => serverPerf.ServerId == alert.ServerId) != null)
                    {
                        // For an ONLINE row, an alert whose measurement matches none of the six
                        // checks changes nothing, but it still raises the DashboardData
                        // notification.
                        if (DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().ServerStatus == "ONLINE")
                        {
                            if (alert.MeasurementId == MeasurementGuid.PcSystemProcessorQueueLength)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                // The row's current image is passed in so the new alert can raise
                                // the cell but never lower it.
                                serverData.CPUQueueLength = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().CPUQueueLength);
                            }

                            if (alert.MeasurementId == MeasurementGuid.PcMemoryAvailableMBytes)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                serverData.AvailableMemory = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().AvailableMemory);
                            }

                            if (alert.MeasurementId == MeasurementGuid.SqlLockRequestsPerSec)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                serverData.LockRequests = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().LockRequests);
                            }

                            if (alert.MeasurementId == MeasurementGuid.SqlDeadlocks)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                serverData.Deadlocks = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().Deadlocks);
                            }

                            if (alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerWrite)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                serverData.DiskWriteTIme = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().DiskWriteTIme);
                            }

                            if (alert.MeasurementId == MeasurementGuid.PcPhysicalDiskAvgDiskSecPerRead)
                            {
                                var serverData = DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault();
                                serverData.DiskReadTIme = GetAlertImage(alert, DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().DiskReadTIme);
                            }
                        }
                        else
                        {
                            // Any alert for a row that is not ONLINE resets all six cells to
                            // crosses, whatever the alert's measurement is.
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().CPUQueueLength = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().AvailableMemory = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().LockRequests = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().Deadlocks = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().DiskWriteTIme = @"..\Images\Cross.png";
                            DashboardData.Where(serverPerf => serverPerf.ServerId == alert.ServerId).FirstOrDefault().DiskReadTIme = @"..\Images\Cross.png";
                            RaisePropertyChanged(() => DashboardData);
                        }

                        RaisePropertyChanged(() => DashboardData);
                    }
                }
            }

            // Count with a predicate counts the same way as the Where/Count pairs in the other
            // passes.
            CriticalQueueLength = DashboardData.Count((obj => obj.CPUQueueLength == "..\\Images\\Alerts\\Shield_High.png")).ToString();
            CriticalLockRequests = DashboardData.Count((obj => obj.LockRequests == "..\\Images\\Alerts\\Shield_High.png")).ToString();
            CriticalMemory = DashboardData.Count((obj => obj.AvailableMemory == "..\\Images\\Alerts\\Shield_High.png")).ToString();
            CriticalDeadlocks = DashboardData.Count((obj => obj.Deadlocks == "..\\Images\\Alerts\\Shield_High.png")).ToString();
            CriticalDiskWriteTime = DashboardData.Count((obj => obj.DiskWriteTIme == "..\\Images\\Alerts\\Shield_High.png")).ToString();
            CriticalDiskReadTime = DashboardData.Count((obj => obj.DiskReadTIme == "..\\Images\\Alerts\\Shield_High.png")).ToString();

            MediumQueueLength = DashboardData.Count((obj => obj.CPUQueueLength == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
            MediumLockRequests = DashboardData.Count((obj => obj.LockRequests == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
            MediumMemory = DashboardData.Count((obj => obj.AvailableMemory == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
            MediumDeadlocks = DashboardData.Count((obj => obj.Deadlocks == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
            MediumDiskWriteTime = DashboardData.Count((obj => obj.DiskWriteTIme == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
            MediumDiskReadTime = DashboardData.Count((obj => obj.DiskReadTIme == "..\\Images\\Alerts\\Shield_Medium.png")).ToString();
        }


        /// <summary>
        /// SignalR client initialization
        /// </summary>
        private void InitializeSignalrHubs()
        {
            try
            {
                // GetNewHubConnection is provided by the base class. A null result throws the
                // resource message, and the catch below logs it, leaving all three proxies null.
                m_hubConnection = GetNewHubConnection();
                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }
                // All proxies and handlers are set up before Start, which the SignalR client
                // requires for hub proxies.
                m_measuredValueHubProxy = m_hubConnection.CreateHubProxy("MeasuredValueHub");
                m_alertHubProxy = m_hubConnection.CreateHubProxy("AlertHub");
                m_serverHubProxy = m_hubConnection.CreateHubProxy("ServerHub");

                m_measuredValueHubProxy.On<byte[]>(
                    "newMeasuredValues",
                    res =>
                    {
                        // The pushed byte array is decoded by DeserializeCompress into a list,
                        // which is then fed to the status pass.
                        var values = res.DeserializeCompress<List<MonitorMeasuredValue>>();
                        InitializeServerStatus(values);
                    }
                );

                m_alertHubProxy.On<byte[]>(
                    "NewAlerts",
                    (res) =>
                    {
                        // Decodes the pushed alert list and applies it through ProcessNewAlerts.
                        ProcessNewAlerts(res.DeserializeCompress<List<MonitorAlert>>());
                    }
                );

                //Enable dashboard to update if a server is deleted/added
                m_serverHubProxy.On<MonitorServer>(
                    "newServer",
                    res =>
                    {
                        // Task.Run followed by .Result blocks this handler until the rebuilt
                        // dictionary is ready. The rest repeats the startup sequence, except that
                        // the version load starts before the alerts here.
                        var newDictionary = Task.Run(() => ViewModelLocator.Main.UpdateServerDatabasesDictionary(res));
                        ServerDatabasesDictionary = newDictionary.Result;
                        FillServersTable();
                        InitializeServerStatus();
                        InitializeServerVersion();
                        GetInitialAlerts();
                    }
                );
                // A process-wide ServicePointManager setting, applied before the connection
                // starts.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;

                // Wait blocks the constructor until the connection is up. A failure surfaces as an
                // AggregateException, and only its message is logged below.
                m_hubConnection.Start().Wait();
                // Neither Invoke call here is awaited, so a failure in either is not caught by
                // this try block.
                m_measuredValueHubProxy.Invoke("JoinMachineGroup");

                // Invokes the server method "NewAlerts" with a null byte array.
                m_alertHubProxy.Invoke("NewAlerts", (byte[])null);
            }
            catch (Exception e)
            {
                // After a logged failure the constructor still goes on to GetInitialAlerts and
                // InitializeServerVersion, and their own catch blocks log any resulting errors.
                Logger.Error("Problem when trying to initialize communication hubs inside the DashboardViewModel: {0}", e.Message);
            }
        }




        #endregion
    }
}
