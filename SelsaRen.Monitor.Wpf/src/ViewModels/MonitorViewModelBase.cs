/*
 * Base view model for the monitor's WPF screens. It joins property-change notification to
 * DataAnnotations validation: each RaisePropertyChanged reruns Validate, which rebuilds a
 * per-property error map, raises ErrorsChanged and refills the flat AllErrors list. It also keeps
 * a keyed set of child view models, where only the chart kind can be built, and passes incoming
 * measured values to every chart series whose ids match. Static helpers build a SignalR hub
 * connection and wrap service calls so that a failure comes back as a result code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.Base;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using Microsoft.AspNet.SignalR.Client;
using GalaSoft.MvvmLight;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Listing INotifyPropertyChanged again makes the interface map to the members declared here
    /// rather than to the ones in ViewModelBase.
    /// </summary>
    public class MonitorViewModelBase : ViewModelBase, INotifyDataErrorInfo, INotifyPropertyChanged
    {
        public MonitorViewModelBase()
        {
            // InitializeData is virtual, so a derived override runs here, before the derived
            // constructor body has set its own fields.
            InitializeData();
        }

        #region INotifyPropertyChanged members

        /// <summary>
        /// Bindings that go through INotifyPropertyChanged subscribe to this event, not to the
        /// hidden one in ViewModelBase.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every notification also runs a full synchronous Validate on the calling thread, so
        /// frequent property changes each pay for a validation pass.
        /// </summary>
        public new void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            Validate();
        }

        #endregion

        #region INotifyDataErrorInfo members
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Maps a property name to its current messages; a key exists only while that property
        /// fails validation.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> m_errors = new ConcurrentDictionary<string, List<string>>();
        public void OnErrorsChanged(string propertyName)
        {
            if (this.ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }

            // The flat list is rebuilt from scratch after each single-property change, so a
            // Validate touching three properties rebuilds it three times.
            FillAllErrors();
        }

        private void FillAllErrors()
        {
            AllErrors.Clear();
            
            // Messages appear in dictionary enumeration order, not in the order the validator
            // reported them.
            m_errors.Values.ToList().ForEach(strList => 
            {
                foreach (var s in strList)
                {
                    AllErrors.Add(s);
                }
            });
        }

        private ObservableCollection<String> m_allErrors = null;
        public ObservableCollection<String> AllErrors
        {
            get { return m_allErrors; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            List<string> errorsForName;
            // A property with no entry leaves errorsForName null, and null is returned.
            m_errors.TryGetValue(propertyName, out errorsForName);
            return errorsForName;
        }

        public bool HasErrors
        {
            get
            {
                // Computed from the map on each read, so it reflects the last Validate.
                return m_errors.Any(kv => kv.Value != null && kv.Value.Count > 0);
            }
        }

        private object _lock = new object();
        public Task ValidateAsync()
        {
            // Validate fills the bound AllErrors and raises ErrorsChanged, so it is queued on the UI
            // thread; without one it runs on a worker.
            var dispatcher = GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher;
            // InvokeAsync(...).Task completes when Validate has run on the UI thread, so callers
            // can await the refreshed errors.
            return dispatcher == null ? Task.Run(() => Validate()) : dispatcher.InvokeAsync(Validate).Task;
        }

        public void Validate()
        {
            // The lock keeps a Validate on a worker thread from overlapping one on another thread.
            // Each of them clears and adds to the same error map.
            lock (_lock)
            {
                var validationContext = new ValidationContext(this, null, null);
                var validationResults = new List<ValidationResult>();
                // Passing true checks all attributes, not just Required; results that name no
                // member are dropped by the grouping below.
                Validator.TryValidateObject(this, validationContext, validationResults, true);

                // Clear previous errors
                foreach (var kv in m_errors.ToList())
                {
                    // An entry is removed only when no result names that property; properties
                    // still failing are replaced in the next loop instead.
                    if (validationResults.All(r => r.MemberNames.All(m => m != kv.Key)))
                    {
                        List<string> outLi;
                        m_errors.TryRemove(kv.Key, out outLi);
                        OnErrorsChanged(kv.Key);
                    }
                }

                // Add current errors
                var q = from r in validationResults
                        from m in r.MemberNames
                        group r by m into g
                        select g;
                // Each result is grouped under every member it names: result A naming X and Y plus
                // result B naming X gives X two messages and Y one.
                foreach (var prop in q)
                {
                    var messages = prop.Select(r => r.ErrorMessage).ToList();

                    if (m_errors.ContainsKey(prop.Key))
                    {
                        List<string> outLi;
                        // Removing and re-adding replaces the list, so ErrorsChanged fires for
                        // every failing property on each pass, even if the messages are unchanged.
                        m_errors.TryRemove(prop.Key, out outLi);
                    }

                    m_errors.TryAdd(prop.Key, messages);
                    OnErrorsChanged(prop.Key);
                }
            }
        }

        #endregion

        #region Properties and Methods

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // For example, () => IsBusy becomes the name "IsBusy".
            RaisePropertyChanged(Extensions.GetMemberInfo(property).Name);
        }

        private bool m_isBusy;
        
        public bool IsBusy
        {
            get { return m_isBusy; }
            set
            {
                // Raises the notification, and so validation, even when the value is unchanged.
                m_isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool m_isDataInitialized;
        public bool IsDataInitialized
        {
            get { return m_isDataInitialized; }
            // Only derived classes can set this flag; nothing in this class sets or reads it.
            protected set { m_isDataInitialized = value; }
        }

        public virtual void InitializeData()
        {
            // Replacing the collection and notifying lets bindings switch to the new instance; the
            // error map itself is not cleared.
            m_allErrors = new ObservableCollection<string>();
            RaisePropertyChanged(() => AllErrors);
        }

        /// <summary>
        /// Called by a view once its controls are loaded; a view model with work to do then overrides it.
        /// </summary>
        public virtual void ControlInitialize()
        {
        }

        /// <summary>
        /// Runs a WCF service call with the operation timeout raised to timeoutSeconds; a failure is
        /// logged and returned as the result instead of thrown.
        /// </summary>
        public SelsaRen.Monitor.Shared.HubActionResult InvokeLongRunningTaskOnService(Action action, int timeoutSeconds)
        {
            try
            {
                // The timeout is raised before the action runs; if either step throws, only the
                // exception message is kept in the result.
                SelsaRen.Monitor.Communication.ClientCommunication.Instance.InvokeLong(timeoutSeconds);
                action();
                return new SelsaRen.Monitor.Shared.HubActionResult(SelsaRen.Monitor.Shared.HubActionResultCode.Success, null);
            }
            catch (Exception ex)
            {
                Logger.Error("Long running service call failed: {0}", ex.Message);
                return new SelsaRen.Monitor.Shared.HubActionResult(SelsaRen.Monitor.Shared.HubActionResultCode.Exception, ex.Message);
            }
        }

        public static HubConnection GetNewHubConnection()
        {
            HubConnection hubConnection = null;
            try
            {
                //Check if ServiceLocationInfo file exists
                string host;
                int port;
                // The service location file takes precedence over the app settings.
                if (ServiceLocationInfo.FileExists())
                {
                    var serviceLocationInfo = ServiceLocationInfo.Load();
                    host = serviceLocationInfo.ServiceHost;
                    port = serviceLocationInfo.ServicePort;
                }
                else
                {
                    host = ConfigurationManager.AppSettings.Get("signalrHost");
                    // Convert.ToInt32 of a missing setting yields 0, while a non-numeric value
                    // throws, is caught, and leaves the method returning null.
                    port = Convert.ToInt32(ConfigurationManager.AppSettings.Get("signalrPort"));
                }
                hubConnection = new HubConnection(string.Format("http://{0}:{1}", host, port));
            }
            catch (Exception ex)
            {
                Logger.Error("Problem when trying to create a communication object used for communicating with backend.", ex.Message);
            }

            // Null when anything above failed, so callers must check before using the connection.
            return hubConnection;
        }

        public void ProcessNewMeasuredValuesForChildDictionary(List<MonitorMeasuredValue> newMeasuredValues)
        {
            if (ChildViewModelsDictionary == null)
                return;
            try
            {
                // Children of any other type are skipped.
                foreach (var childVm in ChildViewModelsDictionary.Values.Where(o => o is ChartViewModel))
                {
                    foreach (var serie in ((ChartViewModel)childVm).Series)
                    {
                        ProcessNewMeasuredValuesForChart((ChartViewModel)childVm, serie.Config, newMeasuredValues);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error("Problem when trying to add measured values to dictionary.", ex.Message);
                Logger.Exception(ex);
            }
        }

        public static void ProcessNewMeasuredValuesForChart(ChartViewModel cvm, MonitorMeasurementConfig mmc, List<MonitorMeasuredValue> newMeasuredValues)
        {
            // Charts not showing current data ignore incoming values entirely.
            if (cvm != null && cvm.IsCurrentDataShown)
            {
                // Lazy query: the three ids must all match the config, and values reach
                // AddMeasuredValue sorted by MeasuredAt, oldest first.
                var mmvList = from mmv in newMeasuredValues
                              where mmv.ServerId == mmc.ServerId &&
                                    mmv.DatabaseId == mmc.DatabaseId &&
                                    mmv.MeasurementId == mmc.MeasurementId
                              orderby mmv.MeasuredAt
                              select mmv;

                // First throws InvalidOperationException when no series holds this config, which
                // the dictionary overload catches and logs.
                cvm.AddMeasuredValue(mmvList, false, cvm.Series.First(i => i.Config == mmc));
            }
        }

        public static void ProcessNewMeasuredValuesForChart(ChartViewModel cvm, IEnumerable<MonitorMeasurementConfig> mmcList, List<MonitorMeasuredValue> newMeasuredValues)
        {
            // Each config filters the same incoming list separately, so a value matching several
            // configs is added once per config.
            foreach (var mmc in mmcList)
            {
                ProcessNewMeasuredValuesForChart(cvm, mmc, newMeasuredValues);
            }
        }

        private Dictionary<string, MonitorViewModelBase> m_childViewModelsDictionary;

        public Dictionary<string, MonitorViewModelBase> ChildViewModelsDictionary
        {
            get { return m_childViewModelsDictionary; }
            set
            {
                m_childViewModelsDictionary = value;
                RaisePropertyChanged(() => ChildViewModelsDictionary);
            }
        }

        public void AddChildViewModelToDictionary(string vmKey, ChildViewModelType childVmType, params object[] initParameters)
        {
            // The dictionary is created on first use, which also raises its change notification.
            if (ChildViewModelsDictionary == null)
            {
                ChildViewModelsDictionary = new Dictionary<string, MonitorViewModelBase>();
            }

            if (!ValidateChildViewModelInitParameters(childVmType, initParameters))
            {
                // Parameters are checked even in demo mode, where they are then ignored.
                throw new Exception(GuiStrings.InvalidParametersPassedToChildviewmodeltype);                
            }

            MonitorViewModelBase childVm;
            
            switch (childVmType)
            {
                case ChildViewModelType.ChartViewModel:
                    if (MainViewModel.IsInDemoMode)
                    {
                        // Demo charts get no title or data sources, whatever was passed in.
                        childVm = new ChartViewModel(null, null, null);
                    }
                    else
                    {
                        childVm = new ChartViewModel(initParameters[0] as String, initParameters[1] as ChartDataSourceConfig[], null);
                    }
                    break;
                default:
                    throw new Exception(GuiStrings.AttemptedToInitializeUnsupportedChildViewmodel);
            }

            // The indexer overwrites any child already stored under the same key.
            ChildViewModelsDictionary[vmKey] = childVm;
        }

        private bool ValidateChildViewModelInitParameters(ChildViewModelType childVmType, params object[] initParameters)
        {
            var ret = false;

            switch (childVmType)
            {
                case ChildViewModelType.ChartViewModel:
                    // Needs at least two parameters, a string then a ChartDataSourceConfig array;
                    // fewer throws IndexOutOfRangeException, and any extra are ignored.
                    ret = initParameters[0] is string && initParameters[1] is ChartDataSourceConfig[];    
                    break;
                default:
                    throw new Exception(GuiStrings.AttemptedToInitializeUnsupportedChildViewmodel);
            }
            
            return ret;
        }

        #endregion
    }
}
