using System;
using System.Threading.Tasks;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Reporting;
using SelsaRen.Monitor.Reporting.InputOutput;
using SelsaRen.Monitor.Reporting.Model;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Communication;
using GalaSoft.MvvmLight.Command;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// View model used when editing an existing or creating a new report
    /// </summary>
    public class ReportEditingViewModel : MonitorViewModelBase
    {
        private string m_definition;
        /// <summary>
        /// Report definition
        /// </summary>
        public string Definition
        {
            get { return m_definition; }
            set
            {
                if (value != m_definition)
                {
                    m_definition = value;
                    RaisePropertyChanged(() => Definition);
                    // Set after the change is raised so the background loop picks up the new text
                    // on its next 500 ms tick; setting the same text again does not trigger
                    // another parse.
                    m_isDefinitionDirty = true;
                }
            }
        }

        /// <summary>
        /// Shall report definition be validated again
        /// </summary>
        private bool m_isDefinitionDirty;
        
        /// <summary>
        /// Background task used to validate report definition
        /// </summary>
        private Task m_validator;

        private string m_definitionValidationError;
        /// <summary>
        /// Last known error in report definition
        /// </summary>
        public string DefinitionValidationError
        {
            get { return m_definitionValidationError; }
            private set
            {
                if (value != m_definitionValidationError)
                {
                    m_definitionValidationError = value;
                    RaisePropertyChanged(() => DefinitionValidationError);
                    // The save command's CanExecute depends on this value, so the button state
                    // follows each validation result.
                    SaveReportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string m_reportName;
        /// <summary>
        /// Report name
        /// </summary>
        [ReportNameValidation]
        public string ReportName
        {
            get { return m_reportName; }
            set
            {
                if (value != m_reportName)
                {
                    m_reportName = value;
                    RaisePropertyChanged(() => ReportName);
                }
            }
        }

        private bool m_isDatabasesTarget;
        /// <summary>
        /// Is this database level report
        /// </summary>
        public bool IsDatabasesTarget
        {
            get { return m_isDatabasesTarget; }
            set
            {
                if (value != m_isDatabasesTarget)
                {
                    m_isDatabasesTarget = value;
                    RaisePropertyChanged(() => IsDatabasesTarget);
                }
            }
        }

        private bool m_isMachineInstancesTarget;
        /// <summary>
        /// Is this instance+machine pair level report
        /// </summary>
        public bool IsMachineInstancesTarget
        {
            get { return m_isMachineInstancesTarget; }
            set
            {
                if (value != m_isMachineInstancesTarget)
                {
                    m_isMachineInstancesTarget = value;
                    RaisePropertyChanged(() => IsMachineInstancesTarget);
                }
            }
        }

        private bool m_isMultiMachineInstancesTarget;
        /// <summary>
        /// Is report for scoped instances
        /// (all instances) or (one machine + all available instances on it)
        /// </summary>
        public bool IsMultiMachineInstancesTarget
        {
            get { return m_isMultiMachineInstancesTarget; }
            set
            {
                if (value != m_isMultiMachineInstancesTarget)
                {
                    m_isMultiMachineInstancesTarget = value;
                    RaisePropertyChanged(() => IsMultiMachineInstancesTarget);
                }
            }
        }

        private bool m_isAllInstancesTarget;
        /// <summary>
        /// Is report for all running instances
        /// </summary>
        public bool IsAllInstancesTarget
        {
            get { return m_isAllInstancesTarget; }
            set
            {
                if (value != m_isAllInstancesTarget)
                {
                    m_isAllInstancesTarget = value;
                    RaisePropertyChanged(() => IsAllInstancesTarget);
                }
            }
        }

        private bool m_isMachinesTarget;
        /// <summary>
        /// Is report for selected machines (all available instances on those machines)
        /// </summary>
        public bool IsMachinesTarget
        {
            get { return m_isMachinesTarget; }
            set
            {
                if (value != m_isMachinesTarget)
                {
                    m_isMachinesTarget = value;
                    RaisePropertyChanged(() => IsMachinesTarget);
                }
            }
        }

        /// <summary>
        /// Report being edited
        /// </summary>
        public MonitorReport EditedReport { get; private set; }

        /// <summary>
        /// True if new report is being created
        /// </summary>
        public bool IsNewReport
        {
            get;
            private set;
        }

        /// <summary>
        /// Category of report being edited
        /// </summary>
        public ReportCategoryViewModel Category
        {
            get;
            private set;
        }

        /// <summary>
        /// Parent report view model
        /// </summary>
        private ReportViewModel m_parent;

        private RelayCommand m_saveReportCommand;
        /// <summary>
        /// Command executed when report is to be saved
        /// </summary>
        public RelayCommand SaveReportCommand
        {
            get
            {
                // Created on first use; a save is allowed only while DefinitionValidationError is
                // null or empty, so it is also allowed before the first background parse finishes.
                return m_saveReportCommand ??
                       (m_saveReportCommand =
                        new RelayCommand(
                            () =>
                                {
                                    m_parent.SaveReportChanges();
                                    // Switches the parent back to its first tab after saving.
                                    m_parent.ActiveTabIndex = ReportViewModel.TabReportGeneration;
                                },
                            () => string.IsNullOrEmpty(DefinitionValidationError)));
            }
        }

        /// <summary>
        /// Shall background validator stop its activity
        /// </summary>
        private bool m_editingStopped;

        /// <summary>
        /// Create view model for editing existing report
        /// </summary>
        /// <param name="existingReport">Report to edit</param>
        /// <param name="category">Reports category (this report's or new report category)</param>
        /// <param name="parent">Parent view model</param>
        public ReportEditingViewModel(MonitorReport existingReport, ReportCategoryViewModel category, ReportViewModel parent)
        {
            Init(false, existingReport, category, parent);
        }

        /// <summary>
        /// Create view model for creating new report
        /// </summary>
        /// <param name="category">New report category</param>
        /// <param name="parent">Parent view model</param>
        public ReportEditingViewModel(ReportCategoryViewModel category, ReportViewModel parent)
        {
            // A new report starts as a database level report with the default name and definition;
            // its Id stays empty until SaveReportDefinition assigns one.
            var report = new MonitorReport
            {
                CategoryId = category.Category.Id,
                FilterOptions = (int)ReportInfo.FilteringOptions.DatabasesReport,
                Name = GuiStrings.DefaultNewReportName,
                Metadata = GuiStrings.DefaultNewReportDefinition
            };

            Init(true, report, category, parent);
        }

        /// <summary>
        /// Initialize report editing view model members
        /// </summary>
        /// <param name="isNewReport">True when creating new report</param>
        /// <param name="report">Report being edited</param>
        /// <param name="category">Edited report category</param>
        /// <param name="parent">Parent report view model</param>
        private void Init(bool isNewReport, MonitorReport report, ReportCategoryViewModel category, ReportViewModel parent)
        {
            IsNewReport = isNewReport;
            m_parent = parent;
            Category = category;
            EditedReport = report;
            // Setting Definition here marks it dirty, so the first loop pass validates the initial
            // definition at once.
            Definition = report.Metadata;
            ReportName = report.Name;
            InitTarget(report);

            // Started without awaiting; it stops only when Cleanup is called.
            m_validator = ValidatingLoopAsync();
        }

        /// <summary>
        /// Init members that represent report targets
        /// </summary>
        /// <param name="report"></param>
        private void InitTarget(MonitorReport report)
        {
            // Only one target flag is set from the stored value. A combined or unknown value,
            // including NothingRegistered, throws, so a report saved with more than one target
            // flag cannot be opened again here.
            switch (report.FilterOptions)
            {
                case (int)ReportInfo.FilteringOptions.InstancesReport:
                    IsMultiMachineInstancesTarget = true;
                    break;

                case (int)ReportInfo.FilteringOptions.MachineInstancesReport:
                    IsMachineInstancesTarget = true;
                    break;

                case (int)ReportInfo.FilteringOptions.AllInstancesReport:
                    IsAllInstancesTarget = true;
                    break;

                case (int)ReportInfo.FilteringOptions.DatabasesReport:
                    IsDatabasesTarget = true;
                    break;

                case (int)ReportInfo.FilteringOptions.MachinesReport:
                    IsMachinesTarget = true;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Periodically check report definition and exit when signaled
        /// </summary>
        /// <returns></returns>
        private async Task ValidatingLoopAsync()
        {
            // Runs on the UI thread's context: the awaits resume there, so property setters and
            // RaiseCanExecuteChanged are reached from the UI thread while only the parse runs on
            // the pool. The loop ends only after Cleanup sets m_editingStopped, checked at most
            // every 500 ms, so a view model never cleaned up keeps polling.
            while (!m_editingStopped)
            {
                //  If definition changes, parse it
                if (m_isDefinitionDirty)
                {
                    // Cleared before parsing so an edit made while the parse is running sets the
                    // flag again and is parsed on a later pass instead of being lost.
                    m_isDefinitionDirty = false;

                    ReportNode report = null;
                    string errMsg = null;
                    // Reads Definition when the pool task runs, which may already be newer than
                    // the value that set the flag; a later edit still gets its own pass because
                    // the flag is set again.
                    await Task.Run(
                        () => Generator.TryRead(Definition, out report, out errMsg));

                    // A null errMsg clears the error, which makes SaveReportCommand executable
                    // again through the setter.
                    DefinitionValidationError = errMsg;
                }

                //  Releave CPU
                await Task.Delay(TimeSpan.FromMilliseconds(500));
            }
        }


        /// <summary>
        /// Save report definition and targets into edited report
        /// </summary>
        public bool SaveReportDefinition()
        {
            // Validates again synchronously rather than trusting DefinitionValidationError, which
            // may be up to 500 ms behind the current text.
            ReportNode report;
            string errMsg;

            if (!Generator.TryRead(Definition, out report, out errMsg))
            {
                Logger.Error(errMsg);
                return false;
            }

            //Check report name
            if (String.IsNullOrWhiteSpace(ReportName))
                return false;

            //  Set ID for custom templated report
            if (EditedReport.Id == Guid.Empty)
                EditedReport.Id = Guid.NewGuid();

            //  Save report metadata and name
            EditedReport.Metadata = Definition;
            EditedReport.Name = ReportName;

            //  Save report target
            EditedReport.FilterOptions = (int)ReportInfo.FilteringOptions.NothingRegistered;
            if (IsDatabasesTarget)
                EditedReport.FilterOptions |= (int)ReportInfo.FilteringOptions.DatabasesReport;
            if (IsMachineInstancesTarget)
                EditedReport.FilterOptions |= (int)ReportInfo.FilteringOptions.MachineInstancesReport;
            if (IsMultiMachineInstancesTarget)
                EditedReport.FilterOptions |= (int)ReportInfo.FilteringOptions.InstancesReport;
            if (IsAllInstancesTarget)
                EditedReport.FilterOptions |= (int)ReportInfo.FilteringOptions.AllInstancesReport;
            if (IsMachinesTarget)
                EditedReport.FilterOptions |= (int)ReportInfo.FilteringOptions.MachinesReport;

            //  Insert or update depending if this is new report
            try
            {
                Task.Run(() =>
                {
                    // Insert for a report created here, update for an existing one.
                    if (IsNewReport)
                        BaseCommunication<ClientCommunication>.Instance.Invoke.InsertReport(EditedReport);
                    else
                        BaseCommunication<ClientCommunication>.Instance.Invoke.UpdateReport(EditedReport);
                }).Wait();
            }
            catch (AggregateException ex)
            {
                // A failed call leaves the report unsaved.
                Logger.Exception(ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Notify background validator to stop
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            // Only signals the loop; the loop may run one more parse or delay before it sees the
            // flag and ends.
            m_editingStopped = true;
        }
    }
}
