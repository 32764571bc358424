/*
 * Fetches per-query statistics for one monitored server over a SignalR hub and shapes them for a
 * WPF view. The constructor stores the server, sets a default row count, opens the hub connection
 * and blocks until it starts, then calls GetQueryData. GetQueryData makes the hub call through
 * ExtendedAsyncWorkerHelper.CallAsyncUI and numbers each returned row. Its second callback builds
 * three top-five chart series, by CPU, duration and IO, refills the grid and selects the first
 * row. IsBusy is set at the start of each load and cleared on both branches of that second
 * callback, and CmdRefreshQuery repeats the same load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNet.SignalR.Client;
using Telerik.Charting;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class QueryAnylizeViewModel : MonitorViewModelBase
    {
        #region private members

        /// <summary>
        /// Created in InitializeSignalrHubs and stopped in Cleanup.
        /// </summary>
        private HubConnection m_hubConnection;
        /// <summary>
        /// Stays null when InitializeSignalrHubs fails, so the later GetQueryInfo call throws, is
        /// logged, and the load ends on the null-result branch.
        /// </summary>
        private IHubProxy m_measuredValueHubProxy;
        private MonitorQueryValue m_selectedQuery;

        private RelayCommand m_cmdRefreshQuery;

        #endregion
        #region public properties

        /// <summary>
        /// This instance is kept and refilled on each load, while the three chart collections below
        /// are replaced with new instances each time.
        /// </summary>
        public ThreadSafeObservableCollection<MonitorQueryValue> QueryData {get; set;}

        public ThreadSafeObservableCollection<CategoricalDataPoint> TopQueriesCpu { get; set; }
        public ThreadSafeObservableCollection<CategoricalDataPoint> TopQueriesDuration { get; set; }
        public ThreadSafeObservableCollection<CategoricalDataPoint> TopQueriesIO { get; set; }

        private MonitorServer Server { get; set; }

        /// <summary>
        /// Sent as the row count argument of GetQueryInfo and read again on each refresh; it raises
        /// no change notification.
        /// </summary>
        public int NumberOfQueries {get;set;}

        public MonitorQueryValue SelectedQuery
        {
            get { return m_selectedQuery; }
            set
            {
                m_selectedQuery = value;
                RaisePropertyChanged(() => SelectedQuery);
            }
        }
        #endregion

        /// <summary>
        /// Server must be assigned before InitializeSignalrHubs, which throws, and logs, when it is
        /// null.
        /// </summary>
        public QueryAnylizeViewModel(MonitorServer server, ThreadSafeObservableCollection<MonitorDatabase> databases)
        {
            QueryData = new ThreadSafeObservableCollection<MonitorQueryValue>();

            TopQueriesCpu = new ThreadSafeObservableCollection<CategoricalDataPoint>();
            TopQueriesDuration = new ThreadSafeObservableCollection<CategoricalDataPoint>();
            TopQueriesIO = new ThreadSafeObservableCollection<CategoricalDataPoint>();

            Server = server;

            NumberOfQueries = 100;

            InitializeSignalrHubs();

            GetQueryData();
        }

        private void GetQueryData()
        {
            IsBusy = true;

            ExtendedAsyncWorkerHelper.CallAsyncUI(
                    //Do some heavy work here
                arg =>
                {
                    IEnumerable<MonitorQueryValue> result = null;
                    try
                    {
                        // Result blocks the worker thread until the hub replies to GetQueryInfo
                        // with the server id and row count.
                        result = m_measuredValueHubProxy.Invoke<IEnumerable<MonitorQueryValue>>("GetQueryInfo", Server.Id,NumberOfQueries).Result;

                        // Labels follow the hub's order starting at 1, so the third row becomes
                        // "Query #3"; these labels are the chart categories.
                        int index = 1;
                        foreach (MonitorQueryValue item in result)
                        {
                            item.LocalId = string.Format("Query #{0}", index);
                            index++;
                        }

                        Logger.Info("Query result:{0}", result != null ? result.Count().ToString() : "No list");

                        // Holds the worker one second after the data arrives, delaying the UI
                        // callback by that much.
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex);
                    }

                    // Stays null when the hub call or the numbering loop threw, which the UI
                    // callback checks.
                    return result;
                },

                //Updating UI
                result =>
                {

                    if (result == null)
                    {
                        // This branch clears IsBusy itself because the finally block below only
                        // covers the else branch.
                        IsBusy = false;
                        Logger.Error("No data retrieved QET");
                    }
                    else
                    {
                        try
                        {
                            // Each series keeps the five rows with the highest value, highest
                            // first; fewer rows give fewer points, and OrderByDescending is
                            // stable, so ties keep the hub's order.
                            List<CategoricalDataPoint> topQueriesCpuDataPoints = result.OrderByDescending(x => x.AvgCPUTime).Take(5).Select(x =>
                            {
                                return new CategoricalDataPoint { Category = x.LocalId, Value = x.AvgCPUTime };
                            }).ToList();

                            // A new collection replaces the old one, so the chart sees it only
                            // through the RaisePropertyChanged calls below.
                            TopQueriesCpu = new ThreadSafeObservableCollection<CategoricalDataPoint>(topQueriesCpuDataPoints);


                            List<CategoricalDataPoint> topQueriesDurationDataPoints = result.OrderByDescending(x => x.AvgDuration).Take(5).Select(x =>
                            {
                                return new CategoricalDataPoint { Category = x.LocalId, Value = x.AvgDuration };
                            }).ToList();

                            TopQueriesDuration = new ThreadSafeObservableCollection<CategoricalDataPoint>(topQueriesDurationDataPoints);


                            List<CategoricalDataPoint> topQueriesIODataPoints = result.OrderByDescending(x => x.AvgIO).Take(5).Select(x =>
                            {
                                return new CategoricalDataPoint { Category = x.LocalId, Value = x.AvgIO };
                            }).ToList();

                            TopQueriesIO = new ThreadSafeObservableCollection<CategoricalDataPoint>(topQueriesIODataPoints);



                            QueryData.Clear();
                            QueryData.AddRange(result, true);

                            // Null when the hub returned an empty list.
                            SelectedQuery = QueryData.FirstOrDefault();
           
                            RaisePropertyChanged(() => QueryData);
                            RaisePropertyChanged(() => TopQueriesCpu);
                            RaisePropertyChanged(() => TopQueriesDuration);
                            RaisePropertyChanged(() => TopQueriesIO);
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(ex);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                });
        }

        /// <summary>
        /// Any failure here is only logged, so the view model is still constructed, just without a
        /// working proxy.
        /// </summary>
        public void InitializeSignalrHubs()
        {
            try
            {
                if (Server != null)
                {
                    Guid examineServerInstanceKey = Server.Id;
                }
                else
                {
                    throw new Exception(GuiStrings.MissingServerObjectForWhoseMessagesToSubscribe);
                }


                m_hubConnection = GetNewHubConnection();
                if (m_hubConnection == null)
                {
                    throw new Exception(GuiStrings.HubconnectionObjectIsMissing);
                }

                m_measuredValueHubProxy = m_hubConnection.CreateHubProxy("MeasuredValueHub");

                // This is a process-wide ServicePointManager setting that caps concurrent HTTP
                // connections per host for service points created after it.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;
                m_hubConnection.Start().Wait();

            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to initialize communication hubs inside the QueryAnylizeViewModel.", ex.Message);
            }
        }

        /// <summary>
        /// Stops the hub connection before the base cleanup runs.
        /// </summary>
        public override void Cleanup()
        {
            if (m_hubConnection != null)
                m_hubConnection.Stop();

            base.Cleanup();
        }

        #region public commands

        public RelayCommand CmdRefreshQuery
        {
            get
            {
                // Built on first access; later reads return the same command.
                m_cmdRefreshQuery = m_cmdRefreshQuery ?? new RelayCommand(() => GetQueryData());
                return m_cmdRefreshQuery;
            }
        }

        #endregion
    }
}
