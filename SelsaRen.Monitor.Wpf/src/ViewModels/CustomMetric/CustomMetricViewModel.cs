/*
 * Backs a dialog for editing custom metrics and keeps every edit in memory until OK sends all of
 * them to the hub in one call. The constructor loads the existing custom measurements from
 * MainViewModel into CustomMetrics. Creating or cloning a metric adds it to both CustomMetrics and
 * MetricsToAdd, and deleting one moves it from CustomMetrics into MetricsToRemove. OK validates
 * the list, converts the pending CustomMetricData items into MonitorMeasurement objects and sends
 * the added, deleted and updated lists along with instance ids from the selected hierarchy item.
 * On success it refreshes the measurement dictionary and clears saved performance layouts, and a
 * separate path lets the user pick action tags and run the selected metric's query against a
 * server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Properties;
using GalaSoft.MvvmLight.Command;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Wpf.Views.Data;
using GalaSoft.MvvmLight.Messaging;

namespace SelsaRen.Monitor.Wpf.ViewModels.CustomMetric
{
    public class CustomMetricViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Message token sent through MessengerInstance after a successful save, but only when the
        /// main window's child view model is a ManageServersViewModel.
        /// </summary>
        public const string MSG_METRIC_ADDED_REMOVED = "MetricAddedRemoved";

        #region Fields

        /// <summary>
        /// Becomes true once FillCustomMetricsList has copied every loaded measurement into
        /// CustomMetrics.
        /// </summary>
        private bool m_isListFilled;

        private ObservableCollection<CustomMetricData> m_customMetrics = new ObservableCollection<CustomMetricData>();

        /// <summary>
        /// Holds the metrics created in this session by CreateNewCustomMetric or CloneMetric; OK
        /// turns each one into an added measurement unless it was also deleted.
        /// </summary>
        private ObservableCollection<CustomMetricData> m_metricsToAdd = new ObservableCollection<CustomMetricData>();

        /// <summary>
        /// Holds the metrics deleted in this session, so OK can still send them as deleted
        /// measurements after they leave CustomMetrics.
        /// </summary>
        private ObservableCollection<CustomMetricData> m_metricsToRemove = new ObservableCollection<CustomMetricData>();

        private CustomMetricData m_selectedCustomMetric;

        private RelayCommand m_cmdTestQuery;
        private RelayCommand<Guid> m_cmdCreateClonedMetric;
        private RelayCommand<Guid> m_cmdDeleteCustomMetric;

        #endregion

        #region Constructors

        public CustomMetricViewModel()
        {
            FillCustomMetricsList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// TestCustomMetric passes these to the hub's TestQuery; TestServerId may be null.
        /// </summary>
        public string[] TestParamValues { get; set; }

        public Guid? TestServerId { get; set; }

        public bool IsListFilled
        {
            get { return m_isListFilled; }
            set { m_isListFilled = value; }
        }

        /// <summary>
        /// Builds a new list on every read; it holds the same two strings that
        /// FillCustomMetricsList assigns to SelectedPerformanceType.
        /// </summary>
        public List<string> PerformanceTypeList
        {
            get
            {
                return new List<string>()
                {
                    "SQL Server performance",
                    "Database performance"
                };
            }
        }

        public string[] ActionParameters
        {
            get { return AlertActionTags.ActionTags; }
        }

        public ObservableCollection<CustomMetricData> CustomMetrics
        {
            get
            {
                return m_customMetrics;
            }
            set
            {
                m_customMetrics = value;
                RaisePropertyChanged(() => CustomMetrics);
            }
        }

        public ObservableCollection<CustomMetricData> MetricsToAdd
        {
            get
            {
                return m_metricsToAdd;
            }
            set
            {
                m_metricsToAdd = value;
                RaisePropertyChanged(() => MetricsToAdd);
            }
        }

        public ObservableCollection<CustomMetricData> MetricsToRemove
        {
            get
            {
                return m_metricsToRemove;
            }
            set
            {
                m_metricsToRemove = value;
                RaisePropertyChanged(() => MetricsToRemove);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged, so bindings refresh
        /// on every assignment.
        /// </summary>
        public CustomMetricData SelectedCustomMetric
        {
            get
            {
                return m_selectedCustomMetric;
            }
            set
            {
                if (m_selectedCustomMetric != value)
                {
                    m_selectedCustomMetric = value;
                }
                RaisePropertyChanged(() => SelectedCustomMetric);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends to CustomMetrics without clearing it first, so a second call would list each
        /// measurement twice. A Database type maps to "Database performance" and any other type
        /// maps to "SQL Server performance". An AlertOperator of '&gt;' sets AlertOperatorAbove,
        /// and any other char clears it. Loaded entries start with Modified false, so OK sends them
        /// as updates only once that flag turns true.
        /// </summary>
        public void FillCustomMetricsList()
        {
            foreach (var customMeasurement in MainViewModel.GetCustomMeasurements())
            {
                CustomMetrics.Add(new CustomMetricData
                                 {
                                     Id = customMeasurement.Id,
                                     MetricName = customMeasurement.Caption,
                                     MetricPeriod = customMeasurement.DefaultPeriod,
                                     IsCumulative = customMeasurement.IsCumulative,
                                     MetricUnit = customMeasurement.UnitOfMeasurement,
                                     TriggersAlerts = customMeasurement.TriggersAlert,
                                     AlertPeriod = customMeasurement.AlertThresholdCounter,
                                     AlertThresholdValueHigh = customMeasurement.AlertThresholdValueHigh,
                                     AlertThresholdValueMedium = customMeasurement.AlertThresholdValueMedium,
                                     AlertThresholdValueLow = customMeasurement.AlertThresholdValueLow,
                                     QueryText = customMeasurement.Tag,
                                     SelectedPerformanceType = customMeasurement.Type == MeasurementType.Database ?
                                                "Database performance" : "SQL Server performance",
                                     UseWholeNumbers = customMeasurement.IsWholeNumber,
                                     AlertOperatorAbove = customMeasurement.AlertOperator == '>',
                                     Modified = false,
                                 });
                RaisePropertyChanged(() => CustomMetrics);
            }

            IsListFilled = true;

            // An empty list gets one fresh metric, which also lands in MetricsToAdd, so it reaches
            // the hub as an addition if the dialog is confirmed and the metric passes validation.
            if (CustomMetrics.Count == 0)
            {
                CreateNewCustomMetric();
            }
            else
            {
                SelectedCustomMetric = CustomMetrics.ElementAt(0);
            }
        }

        /// <summary>
        /// Returns the lowest unused name of the form "Custom metric (n)" for n from 1 to 499, by
        /// exact name match. For example, if "Custom metric (1)" and "Custom metric (3)" are
        /// listed, n=1 is taken and n=2 is free, so it returns "Custom metric (2)". If all 499
        /// names are in use, it returns an empty string.
        /// </summary>
        public string SetMetricName()
        {
            if (CustomMetrics.Count == 0)
            {
                return "Custom metric (1)";
            }

            for (int i = 1; i < 500; i++)
            {
                if (CustomMetrics.Where(metric => metric.MetricName == string.Format("Custom metric ({0})", i.ToString())).Count() == 0)
                {
                    return string.Format("Custom metric ({0})", i.ToString());
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Works out which action tags the selected query already contains and opens
        /// SelectActionTagDialog with that map; an empty or null query opens nothing.
        /// </summary>
        private void TestQuery()
        {
            if (string.IsNullOrEmpty(m_selectedCustomMetric.QueryText))
            {
                return;
            }

            // Starts with every AlertActionTag name mapped to false.
            Dictionary<string,bool> usedTags = Enum.GetNames(typeof(AlertActionTag)).ToDictionary(x => x, y => false);
            
            foreach (var tag in AlertActionTags.ActionTags)
            {
                // A tag counts as used when it appears anywhere in the query text, except tags
                // containing the Unknown name. Its key is the tag with leading and trailing
                // percent signs stripped, so a stripped value that is not an enum name adds a new
                // key instead of failing.
                if (m_selectedCustomMetric.QueryText.Contains(tag) &&
                    !tag.Contains(AlertActionTag.Unknown.ToString()))
                {
                    usedTags[tag.TrimStart('%').TrimEnd('%')] = true;
                }
            }
            // ServerId is always marked as used, whether or not the query contains it.
            usedTags[AlertActionTag.ServerId.ToString()] = true;

            var dialog = new SelectActionTagDialog { Owner = App.MainWindow };
            var viewModel = dialog.DataContext as SelectActionTagViewModel;
            viewModel.UsedTags = usedTags;
            viewModel.ParentViewModel = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// The new metric gets a fresh Guid, the next free default name, no performance type and
        /// the above-threshold operator. It is marked Modified, queued as an addition and selected
        /// right away.
        /// </summary>
        public void CreateNewCustomMetric()
        {
            var newMetric = new CustomMetricData
                 {
                     Id = Guid.NewGuid(),
                     MetricName = SetMetricName(),
                     SelectedPerformanceType = null,
                     AlertOperatorAbove = true,
                     Modified = true
                 };

            MetricsToAdd.Add(newMetric);
            CustomMetrics.Add(newMetric);
            RaisePropertyChanged(() => CustomMetrics);
            SelectedCustomMetric = newMetric;
        }

        /// <summary>
        /// A Guid with no matching metric is ignored, and duplicate ids in CustomMetrics would make
        /// SingleOrDefault throw InvalidOperationException. A metric deleted here stays in
        /// MetricsToRemove even if it was created in this session, and OK reconciles that case.
        /// </summary>
        private void RemoveMetric(Guid id)
        {
            var metricToRemove = CustomMetrics.SingleOrDefault(i => i.Id == id);
            if (metricToRemove != null)
            {
                MetricsToRemove.Add(metricToRemove);
                CustomMetrics.Remove(metricToRemove);
            }
        }

        /// <summary>
        /// Expects id to match a listed metric. The copy keeps every setting except Id and name,
        /// which become a new Guid and the next free default name, and it is queued as an addition
        /// and selected.
        /// </summary>
        private void CloneMetric(Guid id)
        {
            var metricToClone = CustomMetrics.SingleOrDefault(i => i.Id == id);

            var newMetric = new CustomMetricData
                       {
                           Id = Guid.NewGuid(),
                           MetricName = SetMetricName(),
                           MetricPeriod = metricToClone.MetricPeriod,
                           IsCumulative = metricToClone.IsCumulative,
                           MetricUnit = metricToClone.MetricUnit,
                           TriggersAlerts = metricToClone.TriggersAlerts,
                           AlertPeriod = metricToClone.AlertPeriod,
                           AlertThresholdValueHigh = metricToClone.AlertThresholdValueHigh,
                           AlertThresholdValueMedium = metricToClone.AlertThresholdValueMedium,
                           AlertThresholdValueLow = metricToClone.AlertThresholdValueLow,
                           QueryText = metricToClone.QueryText,
                           SelectedPerformanceType = metricToClone.SelectedPerformanceType,
                           UseWholeNumbers = metricToClone.UseWholeNumbers,
                           AlertOperatorAbove = metricToClone.AlertOperatorAbove,
                           Modified = true
                       };

            MetricsToAdd.Add(newMetric);
            CustomMetrics.Add(newMetric);
            SelectedCustomMetric = newMetric;
        }

        /// <summary>
        /// Maps dialog data to the measurement shape the hub takes. Name is the caption with its
        /// spaces removed, so "Custom metric (2)" becomes "Custommetric(2)". When TriggersAlerts is
        /// false, the alert fields become the '&gt;' operator, a counter of 1 and null thresholds,
        /// whatever the dialog held. AlertEnabled follows TriggersAlerts.
        /// </summary>
        public MonitorMeasurement CreateMeasurementFromData(CustomMetricData data)
        {
            return new MonitorMeasurement
            {
                Id = data.Id,
                Type = data.SelectedPerformanceTypeEnum,
                Group = MeasurementGroup.CustomMeasurements,
                Name = data.MetricName.Replace(" ", ""),
                Caption = data.MetricName,
                Description = string.Empty,
                Tag = data.QueryText,
                UnitOfMeasurement = data.MetricUnit,
                IsSimple = true,
                TriggersAlert = data.TriggersAlerts,
                AlertEnabled = data.TriggersAlerts,
                AlertOperator = data.TriggersAlerts ? data.AlertOperator : '>',
                AlertThresholdCounter = data.TriggersAlerts ? Convert.ToInt32(data.AlertPeriod) : 1,
                AlertThresholdValueLow = data.TriggersAlerts ? data.AlertThresholdValueLow : null,
                AlertThresholdValueMedium = data.TriggersAlerts ? data.AlertThresholdValueMedium : null,
                AlertThresholdValueHigh = data.TriggersAlerts ? data.AlertThresholdValueHigh : null,
                DefaultPeriod = data.MetricPeriod,
                ReturnType = MeasurementReturnType.SingleValueMeasurement,
                Settings = data.CalculateMeasurementsSettings(),
                IsCustom = true,
                AlertUsingBaselines = false
            };
        }

        /// <summary>
        /// Returns true when every listed metric is valid; otherwise shows one error listing the
        /// names of all invalid metrics and returns false.
        /// </summary>
        public bool ValidateMetrics()
        {
            string invalidMetrics = string.Empty;
            bool allValid = true;

            // Only metrics still in CustomMetrics are checked, so deleted ones never block saving.
            foreach (var metric in CustomMetrics)
            {
                if (!metric.IsValid)
                {
                    invalidMetrics += "\n-" + metric.MetricName;
                    allValid = false;
                }
            }

            if (allValid)
            {
                return true;
            }

            CustomMessageBox.Show("The following metrics are not valid:\n" + invalidMetrics + "\n\nPlease, fix these errors in order to save the changes.",
                PredefinedDialogLayout.Error, App.MainWindow);

            return false;
        }

        /// <summary>
        /// Runs the selected metric's query through the hub with TestParamValues and TestServerId,
        /// then shows either the hub's error result or a success message. Exceptions are logged and
        /// shown rather than propagated.
        /// </summary>
        public void TestCustomMetric()
        {
            try
            {
                var result = BaseCommunication<ClientCommunication>.Instance.Invoke.TestQuery(SelectedCustomMetric.QueryText,TestParamValues, TestServerId);
                if (result.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    CustomMessageBox.Show(GuiStrings.CustomMetricTestExecutedSuccessfully,
                        PredefinedDialogLayout.Information, App.MainWindow);
                }
            }
            catch (Exception exc)
            {
                SelsaRen.Common.Logging.Logger.Error("Error when trying to test alert action: {0}", exc.Message);
                CustomMessageBox.Show(exc.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
        }

        /// <summary>
        /// When validation fails, nothing is sent and the dialog stays open with its edits.
        /// </summary>
        public override void OK(object obj)
        {
            if (ValidateMetrics())
            {
                IsBusy = true;
                List<MonitorMeasurement> deletedMetrics = new List<MonitorMeasurement>();
                List<MonitorMeasurement> addedMetrics = new List<MonitorMeasurement>();
                List<MonitorMeasurement> updatedMetrics = new List<MonitorMeasurement>();

                // A metric created and then deleted in the same session is dropped from
                // MetricsToAdd, so it is not sent in addedMetrics.
                foreach (CustomMetricData metric in MetricsToRemove)
                {
                    if (MetricsToAdd.SingleOrDefault(i => i.Id == metric.Id) != null)
                    {
                        MetricsToAdd.Remove(metric);
                    }
                }

                foreach (CustomMetricData data in MetricsToAdd)
                {
                    MonitorMeasurement measurement = CreateMeasurementFromData(data);
                    addedMetrics.Add(measurement);
                }

                // Deleted metrics use the same mapping as additions, so each one carries its full
                // settings and not only its Id.
                foreach (CustomMetricData data in MetricsToRemove)
                {
                    MonitorMeasurement measurement = CreateMeasurementFromData(data);
                    deletedMetrics.Add(measurement);
                }

                // A metric is sent as updated only if it is still listed, is not queued as an
                // addition and is flagged Modified, so loaded metrics that were never changed are
                // left out.
                foreach (CustomMetricData metric in CustomMetrics)
                {
                    if (MetricsToAdd.SingleOrDefault(i => i.Id == metric.Id) == null
                        && MetricsToAdd.SingleOrDefault(i => i.Id == metric.Id) == null
                        && metric.Modified)
                    {
                        MonitorMeasurement measurement = CreateMeasurementFromData(metric);
                        updatedMetrics.Add(measurement);
                    }
                }

                // Ids taken from the selected server or from the group tree, sent along with the
                // changes.
                var enabledInstances = GetEnabledInstances(ViewModelLocator.Main.SelectedHierarchyItem);

                HubActionResult result;
                try
                {
                    result = BaseCommunication<ClientCommunication>.Instance.Invoke.UpdateCustomMeasurements(addedMetrics, deletedMetrics, updatedMetrics, enabledInstances);
                }
                catch (Exception exc)
                {
                    // A failed call is shown and the dialog stays open with its edits.
                    Logger.Error("Error when trying to save custom metrics: {0}", exc.Message);
                    CustomMessageBox.Show(exc.Message, PredefinedDialogLayout.Error, App.MainWindow);
                    IsBusy = false;
                    return;
                }
                // On an error result it is shown but the dialog still closes, since base.OK runs in
                // both cases.
                if (result.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    // Reloads the main view model's measurements so they include the saved
                    // changes.
                    ViewModelLocator.Main.FillMeasurementDictionary();

                    if (ViewModelLocator.Main.ChildViewModel is ManageServersViewModel)
                    {
                        MessengerInstance.Send(new NotificationMessage(string.Empty), MSG_METRIC_ADDED_REMOVED);
                    }

                    // Each key is fetched by position on every pass, so no enumeration of Keys is
                    // open while its value is overwritten. Every non-empty saved server
                    // performance layout is emptied, and the options are saved after each one is
                    // cleared.
                    for (int i = 0; i < ApplicationOptions.Instance.LayoutOptions.ServerPerformanceLayout.Keys.Count; i++)
                    {
                        string fileName = ApplicationOptions.Instance.LayoutOptions.ServerPerformanceLayout.Keys.ElementAt(i);
                        if (ApplicationOptions.Instance.LayoutOptions.ServerPerformanceLayout[fileName] != string.Empty)
                        {
                            ApplicationOptions.Instance.LayoutOptions.ServerPerformanceLayout[fileName] = string.Empty;
                            ApplicationOptions.Instance.Save();
                        }
                    }

                    // Applies the same reset to the database performance layouts.
                    for (int j = 0; j < ApplicationOptions.Instance.LayoutOptions.DatabasePerformanceLayout.Keys.Count; j++)
                    {
                        string fileName = ApplicationOptions.Instance.LayoutOptions.DatabasePerformanceLayout.Keys.ElementAt(j);
                        if (ApplicationOptions.Instance.LayoutOptions.DatabasePerformanceLayout[fileName] != string.Empty)
                        {
                            ApplicationOptions.Instance.LayoutOptions.DatabasePerformanceLayout[fileName] = string.Empty;
                            ApplicationOptions.Instance.Save();
                        }
                    }
                }

                IsBusy = false;
                base.OK(obj);
            }
        }

        /// <summary>
        /// A server yields its own Id plus its ParentId, adding the ParentId only when it differs
        /// from the Id. A group yields its own Id plus, recursively, the ids of every child, and
        /// any other model yields an empty list. Child results are not deduplicated, so a group
        /// holding two servers whose ParentId is the group's Id gives [group, server1, group,
        /// server2, group].
        /// </summary>
        private List<Guid> GetEnabledInstances(HierarchyItem selectedItem)
        {
            List<Guid> ids = new List<Guid>();
            if (selectedItem.Model is MonitorServer)
            {
                MonitorServer instance = selectedItem.Model as MonitorServer;
                ids.Add(instance.Id);
                if (!ids.Contains(instance.ParentId))
                {
                    ids.Add(instance.ParentId);
                }

            }
            else if (selectedItem.Model is MonitorGroup)
            {
                ids.Add((selectedItem.Model as MonitorGroup).Id);
                foreach (HierarchyItem childItem in selectedItem.ChildItems)
                {
                    ids.AddRange(GetEnabledInstances(childItem));
                }
            }

            return ids;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first read and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public RelayCommand CmdTestQuery
        {
            get
            {
                return m_cmdTestQuery ?? (m_cmdTestQuery = new RelayCommand(() =>
                {
                    TestQuery();
                }));
            }
        }

        public RelayCommand<Guid> CmdCreateClonedMetric
        {
            get
            {
                return m_cmdCreateClonedMetric ?? (m_cmdCreateClonedMetric = new RelayCommand<Guid>((id) =>
                {
                    CloneMetric(id);
                }));
            }
        }

        public RelayCommand<Guid> CmdDeleteCustomMetric
        {
            get
            {
                return m_cmdDeleteCustomMetric ?? (m_cmdDeleteCustomMetric = new RelayCommand<Guid>((id) =>
                {
                    RemoveMetric(id);
                }));
            }
        }

        #endregion
    }
}
