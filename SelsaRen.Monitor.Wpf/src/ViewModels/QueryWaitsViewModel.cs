namespace SelsaRen.Monitor.Wpf.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using SelsaRen.Common.Logging;
    using SelsaRen.Monitor.Shared;
    using Crd.Api.PocoObjects;
    using GalaSoft.MvvmLight.Command;
    using SelsaRen.Monitor.Crd.Api;
    using Helpers;
    using Views;
    using SelsaRen.Monitor.Communication;
    using Telerik.Windows.Controls;

    /// <summary>
    /// View model for the query waits view; holds the chosen day or hour, the display mode and the
    /// loaded queries. The last constructed instance is published through the static Model field.
    /// </summary>
    public class QueryWaitsViewModel : MonitorViewModelBase
    {
        #region Fields

        private MonitorServer m_server;

        private ThreadSafeObservableCollection<MonitorDatabase> m_databases;

        private MonitorQueryWaits m_selectedQuery;

        private MonitorQueryText m_selectedQueryText;

        private DateTimeOffset m_selectedDateValue;

        private DateTimeOffset? m_selectedTimeValue;
        
        /// <summary>
        /// Last constructed instance, set in the constructor and cleared in Cleanup; static callers
        /// reach the live view model through it.
        /// </summary>
        public static QueryWaitsViewModel Model;

        #endregion

        #region Properties

        public ThreadSafeObservableCollection<MonitorQueryWaits> QueryData { get; set; }

        private DateTimeOffset m_calendarMinimumValue = DateTimeOffset.MinValue;

        public int NumberOfQueries { get; set; }

        /// <summary>
        /// Entry point for callers without a reference to the view model; does nothing when no
        /// instance is live.
        /// </summary>
        public static void SelectionChange(MonitorQueryWaits data)
        {
            if (null != Model)
                Model.SelectionChanged(data);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">Server instance</param>
        /// <param name="databases">Databases</param>
        /// <param name="selectedDateTime">Constructor parameter, custom defined timeframe</param>
        public QueryWaitsViewModel(MonitorServer server,
            ThreadSafeObservableCollection<MonitorDatabase> databases, DateTimeOffset? selectedDateTime = null)
        {
            m_server = server;
            m_databases = databases;
            if (selectedDateTime != null)
            {
                SelectedDateValue = selectedDateTime.Value;
                // Truncates to the whole hour, e.g. 14:37 becomes 14:00 on the same day, because
                // queries are filtered by hour only.
                SelectedTimeValue = selectedDateTime.Value.Date.AddHours(selectedDateTime.Value.Hour);
            }
            else
            {
                // A null time means the whole day is shown, and IsDaily depends on it.
                SelectedTimeValue = null;
                SelectedDateValue = DateTimeOffset.Now;
            }

            // Singleton instance
            Model = this;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Initialize method for control and view model
        /// </summary>
        public override void ControlInitialize()
        {
            // NumberOfQueries must be set before GetQueryData, because FetchQueryWaits sends it to
            // the server as the row limit.
            NumberOfQueries = 50;
            QueryOption = QueryDisplayMode.Group;
            // Runs synchronously on the calling thread before the data fetch starts.
            InitializeCalendarMinimumValue();

            GetQueryData();
        }

        /// <summary>
        /// For displaying last installation date.
        /// </summary>
        public void InitializeCalendarMinimumValue()
        {
            try
            {          
                var item = ViewModelLocator.Main.SelectedHierarchyItem;
                var selectedItem = item as Views.Data.ServerHierarchyItem;
                if (selectedItem != null)
                {
                    // Assumes the model of a server hierarchy item is a MonitorServer; any other
                    // model throws, and the catch below only logs the error.
                    var server = selectedItem.Model as MonitorServer;
                    var serverId = server.Id;
                    var result = BaseCommunication<ClientCommunication>
                        .Instance
                        .Invoke
                        .GetFirstMeasuredQueryDateForServer(serverId);
                    // The calendar cannot go earlier than the first measured query for this
                    // server; on failure it keeps DateTimeOffset.MinValue.
                    CalendarMinimumValue = result;
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Error initializing calendar minimum value {0}", exc.Message);
            }
        }

        #endregion

        #region Commands

        private RelayCommand m_cmdRefreshQuery;

        public RelayCommand CmdRefreshQuery
        {
            get
            {
                return m_cmdRefreshQuery ?? (m_cmdRefreshQuery = new RelayCommand(GetQueryData));
            }
        }

        private RelayCommand m_cmdRemoveHourPeriod;

        public RelayCommand CmdRemoveHourPeriod
        {
            get
            {
                return m_cmdRemoveHourPeriod ?? (m_cmdRemoveHourPeriod = new RelayCommand(() =>
                    {
                    // Clearing the hour switches IsDaily to true, but data is only reloaded when
                    // the refresh command runs.
                    SelectedTimeValue = null;
                    }));
            }
        }

        /// <summary>
        /// Copy sql text in clipboard
        /// </summary>
        private RelayCommand m_cmdCopyQuery;

        public RelayCommand CmdCopyQuery
        {
            get
            {
                return m_cmdCopyQuery ?? (m_cmdCopyQuery = new RelayCommand(() =>
                {
                    if (m_selectedQuery == null)
                        return;

                    // The query text is fetched in the SelectedQuery setter, so this copies
                    // whatever that call returned, or an empty string.
                    Clipboard.SetText(SelectedQueryText);
                }));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Date timespan picker`s date property
        /// </summary>
        public DateTimeOffset SelectedDateValue
        {
            get
            {
                return m_selectedDateValue;
            }
            set
            {
                m_selectedDateValue = value;
                RaisePropertyChanged(() => SelectedDateValue);
            }
        }

        /// <summary>Date timespan picker`s time property
        /// </summary>
        public DateTimeOffset? SelectedTimeValue
        {
            get
            {
                return m_selectedTimeValue;
            }
            set
            {
                m_selectedTimeValue = value;
                RaisePropertyChanged(()=>SelectedTimeValue);
                // ShowClearHourButton is derived from this value, so it must be raised here too,
                // or the button stays out of date.
                RaisePropertyChanged(() => ShowClearHourButton);
            }
        }

        /// <summary>
        /// Selected query instance
        /// </summary>
        public MonitorQueryWaits SelectedQuery
        {
            get
            {
                return m_selectedQuery;
            }
            set
            {
                m_selectedQuery = value;
                // Runs a synchronous server call on the setter's thread each time a non-null query
                // is selected. A null selection leaves the old text in the field, but
                // SelectedQueryText hides it. A failed call is logged and leaves no text.
                if (null != m_selectedQuery)
                {
                    try
                    {
                        m_selectedQueryText = BaseCommunication<ClientCommunication>.Instance.Invoke.GetQueryText(
                            m_selectedQuery.QueryTextId, 
                            m_selectedQuery.StmOffsetStart, 
                            m_selectedQuery.StmOffsetEnd);
                    }
                    catch (Exception ex)
                    {
                        m_selectedQueryText = null;
                        Logger.Exception(ex);
                    }
                }
                RaisePropertyChanged(() => SelectedQuery);
                RaisePropertyChanged(() => SelectedQueryText);
            }
        }

        /// <summary>
        /// Text binded on segmented textbox
        /// </summary>
        public string SelectedQueryText
        {
            get
            {
                if (null == SelectedQuery || null == m_selectedQueryText)
                    return string.Empty;
                return m_selectedQueryText.SqlText;
            }
        }

        private QueryDisplayMode m_queryOption;

        public QueryDisplayMode QueryOption
        {
            get
            {
                return m_queryOption;
            }
            set
            {
                m_queryOption = value;
                RaisePropertyChanged(() => QueryOption);
            }
        }

        public DateTimeOffset CalendarMinimumValue
        {
            get
            {
                return m_calendarMinimumValue;
            }
            set
            {
                m_calendarMinimumValue = value;
                RaisePropertyChanged(()=>CalendarMinimumValue);
            }
        }

        public DateTimeOffset CalendarMaximumValue
        {
            get
            {
                return DateTimeOffset.Now;
            }
        }

        public bool ShowClearHourButton
        {
            get
            {
                return SelectedTimeValue != null;
            }
        }
        
        /// <summary>
        /// Get data for the view based on property values (NumberOfQueries, SelectedDateValue, QueryOption...)
        /// on a background task and publish it as the QueryData collection.
        /// </summary>
        private async void GetQueryData()
        {
            IsBusy = true;

            // The server call runs on a worker thread. Everything after the await continues on the
            // captured context, normally the UI thread.
            IEnumerable<MonitorQueryWaits> queryData =
                await Task.Factory.StartNew<IEnumerable<MonitorQueryWaits>>(FetchQueryWaits);

            // Need to initialize Lazy loading event handler because query is deserialized from serialized stream,
            // not created on this application, and this event is defined in server assembly
            SelsaRen.Monitor.Crd.Api.PocoObjects.LazyObject.LoadSqlText = LoadQueryText;
            SelsaRen.Monitor.Crd.Api.PocoObjects.LazyObject.LoadSingleWaits = LoadSingleWaits;
            // The collection is replaced rather than filled in place, so the view only sees it
            // after RaisePropertyChanged(() => QueryData).
            QueryData = new ThreadSafeObservableCollection<MonitorQueryWaits>(queryData);

            IsBusy = false;
            RaisePropertyChanged(() => QueryData);
            // IsGrouped and IsSingle are derived from m_queryOption and are raised together with
            // the data they describe.
            RaisePropertyChanged(() => IsGrouped);
            RaisePropertyChanged(() => IsSingle);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Request query waits from the server, normalize their time, order them and give each a local id
        /// </summary>
        /// <returns>Ordered query waits</returns>
        private IEnumerable<MonitorQueryWaits> FetchQueryWaits()
        {
            IEnumerable<MonitorQueryWaits> data = null;
            try
            {
                var dateSettings = GetDateSettings();
                data = BaseCommunication<ClientCommunication>.Instance.Invoke.GetQueryWaits(m_server,
                    NumberOfQueries,
                    dateSettings,
                    IsDaily,
                    IsGrouped);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // A failed or empty response gives an empty list, never null, so the caller can always
            // build a collection from it.
            if (data == null)
                return new List<MonitorQueryWaits>();

            // The data is materialized before times are set, so mutating each item and then
            // sorting on NormalizedTime uses the same objects only if GetQueryWaits returns a
            // stable collection.
            data.ToList().ForEach(q => NormalizeTime(q));

            // The sort is ascending by bucketed time, so LocalId numbers follow time order: the
            // earliest item becomes Query1.
            List<MonitorQueryWaits> queryData = new List<MonitorQueryWaits>(data.OrderBy(p => p.NormalizedTime));

            //Enumerate all queries and add LocalId for them
            int i = 1;
            foreach (var item in queryData)
            {
                item.LocalId = string.Format("Query{0}", i);
                i++;
            }

            return queryData;
        }

        /// <summary>
        /// Request for query plan on server
        /// </summary>
        /// <param name="id">Query plan identifier</param>
        private void OpenQueryPlan(Guid id)
        {
            string plan = BaseCommunication<ClientCommunication>.Instance.Invoke.GetQueryPlanXML(id);
            if (String.IsNullOrEmpty(plan))
                return;

            // A new GUID name per request keeps plans opened at the same time from writing to the
            // same file.
            string fileName = string.Format("plan_{0}.sqlplan", Guid.NewGuid());
            fileName = Path.Combine(FileSystem.MonitorProgramDataFolder, fileName);
            File.AppendAllText(fileName, plan);

            try
            {
                var queryPlanView = new QueryPlanView(fileName);
                queryPlanView.Show();
                Window parent = queryPlanView.ParentOfType<Window>();
                parent.ShowInTaskbar = true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            finally
            {
                // Always deleted, even when the view fails to open, so QueryPlanView must read the
                // file during construction or Show.
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Load single wait for group object
        /// </summary>
        /// <param name="parent">Parent (grouped) query object</param>
        /// <returns>Returns single wait</returns>
        private ICollection<MonitorQueryWaitsSingle> LoadSingleWaits(
            MonitorQueryWaits parent)
        {
            var singleWaitList = BaseCommunication<ClientCommunication>
                .Instance
                .Invoke
                .GetQuerySingleWaits(IsGrouped ? parent.QueryTextId : parent.Id, IsGrouped);
            // Shows the longest waits first.
            return new ThreadSafeObservableCollection<MonitorQueryWaitsSingle>(singleWaitList.OrderByDescending(p=>p.WaitTime));
        }

        /// <summary>
        /// Lazy load include query text event, need to be handled outside of Server, but due to using some 
        /// classes, it must be done in server, so delegate is defined in server and here is handled
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        private string LoadQueryText(MonitorQueryWaits parent)
        {
            try
            {
                MonitorQueryText sql = BaseCommunication<ClientCommunication>.Instance.Invoke.GetQueryText(
                    parent.QueryTextId,
                    parent.StmOffsetStart,
                    parent.StmOffsetEnd);

                // A missing text record gives an empty string and an empty SQL text gives "N/A". A
                // failed call gives null.
                if (sql == null)
                    return string.Empty;

                return string.IsNullOrEmpty(sql.SqlText) ? "N/A" : sql.SqlText;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Normalize measured time to display in graphs
        /// </summary>
        /// <param name="q"></param>
        private void NormalizeTime(MonitorQueryWaits q)
        {
            var d = q.MeasuredAt;

            // Buckets times for graphs: daily view keeps the hour only, e.g. 14:37 becomes 14:00;
            // hourly view rounds down to 5 minutes, e.g. 14:37 becomes 14:35. The offset is
            // preserved.
            q.NormalizedTime = new DateTimeOffset(d.Year, d.Month, d.Day, d.Hour,
            IsDaily ? 0 : (d.Minute - d.Minute % 5), 0, d.Offset);
        }

        /// <summary>
        /// Return curstom timespan (hour and minute) which define query collection range. This is dynamically changed
        /// in VM using properties SelectedDateValue (date time picker value) and SelectedTimeValue (time time picker value)
        /// </summary>
        /// <returns>Returns constructed DateTime with settings from UI</returns>
        private DateTimeOffset GetDateSettings()
        {
            // If there is no selected time on time picker, default collection range is whole date on the date picker
            var selectedDate = SelectedDateValue;
            // Whole-day range starts at midnight; with an hour set, only its hour is used, e.g.
            // 09:00 on the picker date.
            return SelectedTimeValue == null ? selectedDate.Date : selectedDate.Date.AddHours(SelectedTimeValue.Value.Hour);
        }

        /// <summary>
        /// Flags about selected display mode
        /// </summary>
        private bool IsDaily { get { return SelectedTimeValue == null; } }

        public bool IsGrouped { get { return m_queryOption == QueryDisplayMode.Group; } }

        public bool IsSingle { get { return m_queryOption == QueryDisplayMode.Single; } }

        /// <summary>
        /// Raised from chart`s grid. When the data updates, it raises event from Events class,
        /// which calls this method with one parameter, instance of data query.
        /// </summary>
        /// <param name="data">Raised query instance</param>
        internal void SelectionChanged(MonitorQueryWaits data)
        {
            if (data != null)
                SelectedQuery = data;
        }

        #endregion

        #region Base methods
        /// <summary>
        /// On model closed
        /// </summary>
        public override void Cleanup()
        {
            // Clears the static reference so SelectionChange stops forwarding to a closed view
            // model, and the lazy loaders so they no longer hold it.
            Model = null;
            SelsaRen.Monitor.Crd.Api.PocoObjects.LazyObject.LoadSqlText = null;
            SelsaRen.Monitor.Crd.Api.PocoObjects.LazyObject.LoadSingleWaits = null;
            base.Cleanup();
        }
        #endregion

        private RelayCommand<Guid> m_cmdOpenQueryPlan;

        public RelayCommand<Guid> CmdOpenQueryPlan
        {
            get
            {
                return m_cmdOpenQueryPlan ?? (m_cmdOpenQueryPlan = new RelayCommand<Guid>(id =>
                {
                    OpenQueryPlan(id);
                }));
            }
        }
    }
}
