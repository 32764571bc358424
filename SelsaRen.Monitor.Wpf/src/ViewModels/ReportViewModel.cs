using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Reporting.InputOutput;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Communication;
using GalaSoft.MvvmLight.Command;
using Telerik.Reporting;
using ReportParameters = SelsaRen.Monitor.Reporting.Model.ReportParameters;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Represents main ViewModel for generating and viewing reports.
    /// </summary>
    public class ReportViewModel : MonitorViewModelBase
    {
        #region MVVM properties

        public const int TabReportGeneration = 0;
        public const int TabExportedReports = 1;
        public const int TabReportEditing = 2;

        private string m_errorMessage;

        private ReportEditingViewModel m_editingContext;

        private List<ReportCategoryViewModel> m_reports;
        
        private MonitorReport m_selectedReport;

        private int m_activeTabIndex;

        private RelayCommand m_goHomeCommand;

        private RelayCommand m_editReportCommand;

        private RelayCommand m_deleteReportCommand;

        private RelayCommand m_cmdOpenChartVM;

        private DateTime? m_selectedStartTime;
        private DateTime? m_selectedEndTime;

        private MonitorMachine[] m_allMachines;

        private IList m_selectedMachines;
        private MonitorMachine m_selectedMachine;

        private SelectionMode m_machinesSelectionMode;

        private bool m_machineSelectionAvailable;

        private MonitorServer[] m_allInstances;
        private MonitorServer[] m_relevantInstances;

        private IList m_selectedInstances;
        private MonitorServer m_selectedInstance;

        private SelectionMode m_instanceSelectionMode;

        private bool m_instanceSelectionAvailable;

        private MonitorDatabase[] m_allDatabases;
        private MonitorDatabase[] m_relevantDatabases;

        private IList m_selectedDatabases;

        private SelectionMode m_databaseSelectionMode;

        private bool m_databaseSelectionAvailable;

        private RelayCommand m_previewReportCommand;

        private ReportSource m_previewerReportSource;

        private readonly ExportFormatViewModel[] m_exportFormats = new[]
        {
            new ExportFormatViewModel(@"PDF", GuiStrings.AcrobatPdfFile),
            new ExportFormatViewModel(@"XLS", GuiStrings.Excel97_2003),
            new ExportFormatViewModel(@"MHTML", GuiStrings.WebArchive)
        };

        private ExportFormatViewModel m_selectedExportFormat;

        private RelayCommand m_exportCommand;

        private ExportedReportViewModel[] m_exportedReports;

        private bool m_isExporting;

        private bool m_isDonePanelVisible;

        private RelayCommand m_hideDonePanelCommand;

        private RelayCommand m_goToExportedReportsCommand;

        #endregion

        #region MVVM 

        /// <summary>
        /// Gets the error message that should be displayed instead of report contents.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }
            private set
            {
                m_errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }


        /// <summary>
        /// The currently active editing context.
        /// </summary>
        public ReportEditingViewModel EditingContext
        {
            get
            {
                return m_editingContext;
            }
            set
            {
                if (value != m_editingContext)
                {
                    m_editingContext = value;
                    RaisePropertyChanged(() => EditingContext);
                }
            }
        }


        /// <summary>
        /// Gets a list of all reports grouped per category.
        /// </summary>
        public List<ReportCategoryViewModel> Reports
        {
            get
            {
                return m_reports;
            }
            private set
            {
                if (value != m_reports)
                {
                    m_reports = value;
                    RaisePropertyChanged(() => Reports);
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected report.
        /// </summary>
        public MonitorReport SelectedReport
        {
            get
            {
                return m_selectedReport;
            }
            set
            {
                if (value != m_selectedReport)
                {
                    m_selectedReport = value;
                    RaisePropertyChanged(() => SelectedReport);

                    // Update properties for this specific report setup.
                    PreviewerReportSource = null;
                    IsDonePanelVisible = false;

                    // A null report applies options 0, which turns every filter off and sets all
                    // list boxes to single selection.
                    ApplyFilterOptions(value != null ? value.FilterOptions : 0);

                    EditReportCommand.RaiseCanExecuteChanged();
                    DeleteReportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the currently active tab.
        /// </summary>
        public int ActiveTabIndex
        {
            get
            {
                return m_activeTabIndex;
            }
            set
            {
                if (value != m_activeTabIndex)
                {
                    // Clean up some things if the user switched away from the editing tab.
                    if (m_activeTabIndex == TabReportEditing)
                    {
                        CleanupEditingContext();
                    }

                    m_activeTabIndex = value;

                    RaisePropertyChanged(() => ActiveTabIndex);
                }
            }
        }


        /// <summary>
        /// Gets a command to go to the reports home tab.
        /// </summary>
        public RelayCommand GoHomeCommand
        {
            get
            {
                return m_goHomeCommand ?? (m_goHomeCommand = new RelayCommand(() => ActiveTabIndex = TabReportGeneration));
            }
        }


        /// <summary>
        /// Gets a command to edit the selected report.
        /// </summary>
        public RelayCommand EditReportCommand
        {
            get
            {
                return m_editReportCommand ?? (m_editReportCommand = new RelayCommand(
                    () =>
                    {
                        if (SelectedReport != null)
                        {
                            StartEditExistingReport(SelectedReport);
                        }
                    },
                    () => (SelectedReport != null)));
            }
        }


        /// <summary>
        /// Gets a command to delete the selected report.
        /// </summary>
        public RelayCommand DeleteReportCommand
        {
            get
            {
                return m_deleteReportCommand ?? (m_deleteReportCommand = new RelayCommand(
                    () =>
                    {
                        if (SelectedReport != null)
                        {
                            DeleteReport(SelectedReport);
                        }
                    },
                    () => (SelectedReport != null)));
            }
        }

        /// <summary>
        /// Gets a relay command that opens the performance charts for the selected hierarchy item.
        /// </summary>
        public RelayCommand CmdOpenChartVM
        {
            get
            {
                if(m_cmdOpenChartVM == null)
                {
                    m_cmdOpenChartVM = new RelayCommand(() =>
                    {
                        if (ViewModelLocator.Main.SelectedHierarchyItem == null)
                        {
                            // With no hierarchy item selected, the first server item is used;
                            // with no server items there is none, and no chart opens.
                            ViewModelLocator.Main.SelectedHierarchyItem = ViewModelLocator.Main.AllServerHierarchyItem?.FirstOrDefault();
                        }

                        ViewModelLocator.Main.SelectHierarchyItem(ViewModelLocator.Main.SelectedHierarchyItem, true);
                    });
                }

                return m_cmdOpenChartVM;
            }
        }

        /// <summary>
        /// Gets or sets the selected time range.
        /// </summary>
        [ReportDateRangeValidation]
        public DateTime? SelectedStartTime
        {
            get
            {
                return m_selectedStartTime;
            }
            set
            {
                if (value != m_selectedStartTime)
                {
                    m_selectedStartTime = value;
                    RaisePropertyChanged(() => SelectedStartTime);

                    PreviewerReportSource = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected time range.
        /// </summary>
        [ReportDateRangeValidation]
        public DateTime? SelectedEndTime
        {
            get
            {
                return m_selectedEndTime;
            }
            set
            {
                if (value != m_selectedEndTime)
                {
                    m_selectedEndTime = value;
                    RaisePropertyChanged(() => SelectedEndTime);

                    PreviewerReportSource = null;
                }
            }
        }

        /// <summary>
        /// Gets the list of all machines this server knows about.
        /// </summary>
        public MonitorMachine[] AllMachines
        {
            get
            {
                return m_allMachines;
            }
            private set
            {
                if (value != m_allMachines)
                {
                    m_allMachines = value;

                    RaisePropertyChanged(() => AllMachines);
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected machines, for filtering.
        /// </summary>
        public IList SelectedMachines
        {
            get
            {
                return m_selectedMachines;
            }
            set
            {
                if (value != m_selectedMachines)
                {
                    m_selectedMachines = value;

                    RaisePropertyChanged(() => SelectedMachines);
                }

                // Changing the selected machines on which to filter
                // also affects the list of server instances we should select from.
                if (SelectedReport != null && SelectedReport.FilterOptions == MonitorReport.Filter_Machine_InstancesOfMachines)
                {
                    InvalidateRelevantInstances();
                }

                PreviewerReportSource = null;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected machine, for filtering.
        /// </summary>
        public MonitorMachine SelectedMachine
        {
            get
            {
                return m_selectedMachine;
            }
            set
            {
                if (value != m_selectedMachine)
                {
                    m_selectedMachine = value;
                    RaisePropertyChanged(() => SelectedMachine);

                    // Changing the selected machine on which to filter
                    // also affects the list of server instances we should select from.
                    if (SelectedReport != null && SelectedReport.FilterOptions == MonitorReport.Filter_InstancesOfMachine)
                    {
                        InvalidateRelevantInstances();
                    }

                    PreviewerReportSource = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets the selection mode for the machines list box.
        /// </summary>
        public SelectionMode MachinesSelectionMode
        {
            get
            {
                return m_machinesSelectionMode;
            }
            set
            {
                if (value != m_machinesSelectionMode)
                {
                    m_machinesSelectionMode = value;
                    RaisePropertyChanged(() => MachinesSelectionMode);
                }
            }
        }

        /// <summary>
        /// Gets whether the user can change the selected machine.
        /// </summary>
        public bool MachineSelectionAvailable
        {
            get
            {
                return m_machineSelectionAvailable;
            }
            private set
            {
                if (value != m_machineSelectionAvailable)
                {
                    m_machineSelectionAvailable = value;
                    RaisePropertyChanged(() => MachineSelectionAvailable);
                }
            }
        }

        /// <summary>
        /// Gets the server instances relevant to the current machine selection.
        /// </summary>
        public MonitorServer[] RelevantInstances
        {
            get
            {
                // The list is computed lazily and cached. InvalidateRelevantInstances clears it so
                // the next read recomputes it from the current selection.
                if (m_relevantInstances == null)
                {
                    m_relevantInstances = GetFilteredInstances(m_instancesBoundToParent);
                }
                return m_relevantInstances;
            }
        }

        private void InvalidateRelevantInstances()
        {
            m_relevantInstances = null;
            RaisePropertyChanged(() => RelevantInstances);

            SetDefaultInstanceSelection();
        }

        /// <summary>
        /// Gets or sets the currently selected instances, for filtering.
        /// </summary>
        public IList SelectedInstances
        {
            get
            {
                return m_selectedInstances;
            }
            set
            {
                if (value != m_selectedInstances)
                {
                    m_selectedInstances = value;

                    RaisePropertyChanged(() => SelectedInstances);
                }


                PreviewerReportSource = null;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected instance, for filtering.
        /// </summary>
        public MonitorServer SelectedInstance
        {
            get
            {
                return m_selectedInstance;
            }
            set
            {
                if (value != m_selectedInstance)
                {
                    m_selectedInstance = value;
                    RaisePropertyChanged(() => SelectedInstance);

                    // Changing the selected instance on which to filter
                    // also affects the list of databases we should select from.
                    InvalidateRelevantDatabases();

                    PreviewerReportSource = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets the selection mode for the instances list box.
        /// </summary>
        public SelectionMode InstanceSelectionMode
        {
            get
            {
                return m_instanceSelectionMode;
            }
            set
            {
                if (value != m_instanceSelectionMode)
                {
                    m_instanceSelectionMode = value;
                    RaisePropertyChanged(() => InstanceSelectionMode);
                }
            }
        }

        /// <summary>
        /// Gets whether the user can change the selected instance.
        /// </summary>
        public bool InstanceSelectionAvailable
        {
            get
            {
                return m_instanceSelectionAvailable;
            }
            private set
            {
                if (value != m_instanceSelectionAvailable)
                {
                    m_instanceSelectionAvailable = value;
                    RaisePropertyChanged(() => InstanceSelectionAvailable);
                }
            }
        }

        /// <summary>
        /// Gets all databases based on the selected instances.
        /// </summary>
        public MonitorDatabase[] RelevantDatabases
        {
            get
            {
                // The list is computed lazily and cached in the same way. It is cleared whenever
                // SelectedInstance changes.
                if (m_relevantDatabases == null)
                {
                    m_relevantDatabases = GetFilteredDatabases(m_databasesBoundToParent, SelectedInstance);
                }
                return m_relevantDatabases;
            }
        }

        private void InvalidateRelevantDatabases()
        {
            m_relevantDatabases = null;
            RaisePropertyChanged(() => RelevantDatabases);

            SetDefaultDatabaseSelection();
        }

        /// <summary>
        /// Gets or sets the currently selected databases, for filtering.
        /// </summary>
        public IList SelectedDatabases
        {
            get
            {
                return m_selectedDatabases;
            }
            set
            {
                if (value != m_selectedDatabases)
                {
                    m_selectedDatabases = value;

                    RaisePropertyChanged(() => SelectedDatabases);
                }


                PreviewerReportSource = null;
            }
        }


        /// <summary>
        /// Gets or sets the selection mode for the database list box.
        /// </summary>
        public SelectionMode DatabaseSelectionMode
        {
            get
            {
                return m_databaseSelectionMode;
            }
            set
            {
                if (value != m_databaseSelectionMode)
                {
                    m_databaseSelectionMode = value;
                    RaisePropertyChanged(() => DatabaseSelectionMode);
                }
            }
        }

        /// <summary>
        /// Gets whether the user can change the selected databases.
        /// </summary>
        public bool DatabaseSelectionAvailable
        {
            get
            {
                return m_databaseSelectionAvailable;
            }
            private set
            {
                if (value != m_databaseSelectionAvailable)
                {
                    m_databaseSelectionAvailable = value;
                    RaisePropertyChanged(() => DatabaseSelectionAvailable);
                }
            }
        }


        /// <summary>
        /// Gets a command to re-generate the report preview.
        /// </summary>
        public RelayCommand PreviewReportCommand
        {
            get
            {
                return m_previewReportCommand ?? (m_previewReportCommand = new RelayCommand(async () =>
                {
                    try
                    {
                        ErrorMessage = null;

                        PreviewerReportSource = await GenerateReportAsync(SelectedReport, GetReportParameters());
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = ex.AllNestedMessages();
                    }
                }));
            }
        }


        /// <summary>
        /// Gets report source that is used for report previewing and exporting.
        /// </summary>
        public ReportSource PreviewerReportSource
        {
            get
            {
                return m_previewerReportSource;
            }
            private set
            {
                if (value != m_previewerReportSource)
                {
                    m_previewerReportSource = value;

                    RaisePropertyChanged(() => PreviewerReportSource);
                }
            }
        }

        /// <summary>
        /// Gets the list of export formats to choose from.
        /// </summary>
        public ExportFormatViewModel[] ExportFormats
        {
            get
            {
                return m_exportFormats;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected export format.
        /// </summary>
        public ExportFormatViewModel SelectedExportFormat
        {
            get
            {
                return m_selectedExportFormat;
            }
            set
            {
                if (value != m_selectedExportFormat)
                {
                    m_selectedExportFormat = value;

                    RaisePropertyChanged(() => SelectedExportFormat);
                }
            }
        }


        /// <summary>
        /// Gets a command to export the currently selected report.
        /// </summary>
        public RelayCommand ExportCommand
        {
            get
            {
                return m_exportCommand ?? (m_exportCommand = new RelayCommand(async () =>
                {
                    await ExportReportAsync(SelectedReport, GetReportParameters());
                }));
            }
        }

        /// <summary>
        /// Gets the list of reports that were previously exported.
        /// </summary>
        public ExportedReportViewModel[] ExportedReports
        {
            get
            {
                if (m_exportedReports == null)
                {
                    m_exportedReports = LoadExportedReports();
                }
                return m_exportedReports;
            }
            set
            {
                if (value != m_exportedReports)
                {
                    m_exportedReports = value;
                    RaisePropertyChanged(() => ExportedReports);
                }
            }
        }

        /// <summary>
        /// Gets whether any reports are currently being exported.
        /// </summary>
        public bool IsExporting
        {
            get
            {
                return m_isExporting;
            }
            set
            {
                if (value != m_isExporting)
                {
                    m_isExporting = value;

                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }


        /// <summary>
        /// Gets whether the export done panel should be displayed or not.
        /// </summary>
        public bool IsDonePanelVisible
        {
            get
            {
                return m_isDonePanelVisible;
            }
            set
            {
                if (value != m_isDonePanelVisible)
                {
                    m_isDonePanelVisible = value;

                    RaisePropertyChanged(() => IsDonePanelVisible);
                }
            }
        }


        /// <summary>
        /// Gets a command to hide the export done panel.
        /// </summary>
        public RelayCommand HideDonePanelCommand
        {
            get
            {
                return m_hideDonePanelCommand ?? (m_hideDonePanelCommand = new RelayCommand(() =>
                {
                    IsDonePanelVisible = false;
                }));
            }
        }


        /// <summary>
        /// Gets a command to navigate to the exported reports tab.
        /// </summary>
        public RelayCommand GoToExportedReportsCommand
        {
            get
            {
                return m_goToExportedReportsCommand ?? (m_goToExportedReportsCommand = new RelayCommand(() => ActiveTabIndex = TabExportedReports));
            }
        }

        #endregion


        bool m_instancesBoundToParent = true;
        bool m_databasesBoundToParent = true;
        private Dictionary<string, int> categoryOrder = new Dictionary<string, int>()
        {
            {"Statistics",3},
            {"Health",2},
            {"Summary",1},
        };
        
        /// <summary>
        /// Prepares a new ReportViewModel.
        /// </summary>
        public ReportViewModel()
        {
            ActiveTabIndex = TabReportGeneration;

            // The first format, PDF, is selected by default.
            SelectedExportFormat = ExportFormats[0];

            // Default time range is the recent week
            this.m_selectedStartTime = DateTime.Now.AddDays(-7);
            this.m_selectedEndTime = DateTime.Now;
       
        }

        /// <summary>
        /// Loads all data needed for this ViewModel to work correctly.
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

            // The four loads start together and are not awaited here. IsDataInitialized is set
            // only once the report list load has ended, so machines, instances or databases may
            // still be loading after the view counts as initialized.
            LoadReportsAsync().GetAwaiter().OnCompleted(() =>
            {
                IsDataInitialized = true;
            });
            LoadAllMachinesAsync().GetAwaiter().OnCompleted(() =>
            {

            });
            LoadAllInstancesAsync().GetAwaiter().OnCompleted(() =>
            {

            });
            LoadAllDatabasesAsync().GetAwaiter().OnCompleted(() =>
            {

            });
        }

        async Task LoadReportsAsync()
        {
            MonitorReport[] reports = null;
            MonitorReportCategory[] categories = null;

            IsBusy = true;

            try
            {
                await Task.Run(() =>
                {
                    reports = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllReports().ToArray();
                    categories = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllReportCategories().ToArray();
                });
            }
            catch (Exception ex)
            {
                // A failed call leaves the list empty and shows why.
                ErrorMessage = ex.AllNestedMessages();
                return;
            }
            finally
            {
                IsBusy = false;
            }

            var reportCategories = new List<ReportCategoryViewModel>();

            // Categories are ordered by the fixed categoryOrder table, Summary first, then Health,
            // then Statistics. A category name missing from that table makes the dictionary lookup
            // throw, so the whole report list fails to load.
            categories = categories.OrderBy(x=> categoryOrder[x.Name]).ToArray();
            foreach (var cat in categories)
            {
                var theseReports = reports
                    .Where(r => r.CategoryId == cat.Id)
                    .OrderBy(r => r.Name)
                    .ToArray();

                var reportCategory = new ReportCategoryViewModel(this, cat, theseReports);
                reportCategories.Add(reportCategory);
            }

            Reports = reportCategories;
        }

        async Task LoadAllInstancesAsync()
        {
            if (m_allInstances == null)
            {
                MonitorServer[] instances = null;

                try
                {
                    await Task.Run(() =>
                    {
                        instances = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllServers().ToArray();
                    });
                }
                catch (Exception ex)
                {
                    // A failed call leaves the list empty and shows why.
                    ErrorMessage = ex.AllNestedMessages();
                }

                m_allInstances = instances;
                // Instances can arrive after a report was selected, so the cached relevant list is
                // rebuilt and the default instance selection applied again now that data exists.
                InvalidateRelevantInstances();
            }
        }

        async Task LoadAllDatabasesAsync()
        {
            if (m_allDatabases == null)
            {
                MonitorDatabase[] allDatabases = null;

                try
                {
                    await Task.Run(() =>
                    {
                        allDatabases = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllDatabases().ToArray();
                    });
                }
                catch (Exception ex)
                {
                    // A failed call leaves the list empty and shows why.
                    ErrorMessage = ex.AllNestedMessages();
                }

                m_allDatabases = allDatabases;
                // Same reason as for instances: databases may arrive after the report selection,
                // so the relevant list and default selection are recomputed.
                InvalidateRelevantDatabases();
            }
        }

        async Task LoadAllMachinesAsync()
        {
            if (AllMachines == null)
            {
                MonitorMachine[] allMachines = null;

                try
                {
                    await Task.Run(()=>
                    {
                        allMachines = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllMachines().ToArray();
                    });
                }
                catch (Exception ex)
                {
                    // A failed call leaves the list empty and shows why.
                    ErrorMessage = ex.AllNestedMessages();
                }

                AllMachines = allMachines;
                // The default machine is chosen only once machines are known. When no report is
                // selected yet, this does nothing, and ApplyFilterOptions sets the default later.
                SetDefaultMachineSelection();
            }
        }

        void SetDefaultMachineSelection()
        {
            if (SelectedReport != null)
            {
                // In multiple mode, all machines start selected. In single mode, the first machine
                // is chosen, and an empty list leaves the previous SelectedMachine in place.
                if ((SelectedReport.FilterOptions & MonitorReport.Filter_EnableMultipleSelection) == MonitorReport.Filter_EnableMultipleSelection)
                {
                    SelectedMachines = AllMachines;
                }
                else
                {
                    if (AllMachines != null && AllMachines.Length > 0)
                    {
                        SelectedMachine = AllMachines[0];
                    }
                }
            }
        }

        void SetDefaultInstanceSelection()
        {
            if (SelectedReport != null)
            {
                if ((SelectedReport.FilterOptions & MonitorReport.Filter_EnableMultipleSelection_Instance) == MonitorReport.Filter_EnableMultipleSelection_Instance)
                {
                    // In multiple mode, all relevant instances are selected, and this may be null.
                    // In single mode, the first instance is chosen, and SelectedInstance keeps its
                    // old value when the list is empty.
                    SelectedInstances = RelevantInstances;
                }
                else
                {
                    if (RelevantInstances != null && RelevantInstances.Length > 0)
                    {
                        SelectedInstance = RelevantInstances[0];
                    }
                }
            }
        }

        void SetDefaultDatabaseSelection()
        {
            // By default every relevant database is selected, and it is null when there are none.
            SelectedDatabases = RelevantDatabases;
        }

        MonitorServer[] GetFilteredInstances(bool boundToParent)
        {
            if (SelectedReport == null)
            {
                return null;
            }

            // An unbound report lists all instances regardless of machine selection, but still
            // returns null until a report is selected.
            if(!boundToParent)
            {
                return m_allInstances;
            }

            if (m_allInstances == null)
            {
                return null;
            }

            // The switch matches the whole FilterOptions value, not single bits. A report whose
            // options combine these values with other flags falls to default and gets no
            // instances, even when bound to a parent.
            switch (SelectedReport.FilterOptions)
            {
                case MonitorReport.Filter_Machine_InstancesOfMachines:
                    if (SelectedMachines != null)
                    {
                        var selectedMachines = SelectedMachines.Cast<MonitorMachine>();
                        return m_allInstances.Where(inst => selectedMachines.Any(m => m.Id == inst.ParentId)).ToArray();
                    }
                    break;
                case MonitorReport.Filter_InstancesOfMachine:
                    if (SelectedMachine != null)
                    {
                        return m_allInstances.Where(inst => inst.ParentId == SelectedMachine.Id).ToArray();
                    }
                    break;
                default:
                    return null;
            }
            return null;
        }

        MonitorDatabase[] GetFilteredDatabases(bool boundToParent, MonitorServer parent)
        {
            if (boundToParent)
            {
                // The result is null, not an empty array, when there is no selected instance or
                // databases are not loaded yet. Callers must treat null as an empty list.
                return m_allDatabases != null && parent != null ? m_allDatabases.Where(db => db.ParentId == parent.Id).ToArray() : null;
            }
            else
            {
                return m_allDatabases;
            }
        }

        /// <summary>
        /// The instance and database lists are cleared as well, because the SelectedInstance setter
        /// resets them.
        /// </summary>
        void ResetAllSelections()
        {
            SelectedMachines = null;
            SelectedMachine = null;

            SelectedInstances = null;
            SelectedInstance = null;

            SelectedDatabases = null;
        }

        void ApplyFilterOptions(int options)
        {
            DatabaseSelectionAvailable = ((options & MonitorReport.Filter_Database) == MonitorReport.Filter_Database);
            // When this flag is set, databases are limited to the single SelectedInstance.
            // Otherwise every known database is offered.
            m_databasesBoundToParent = ((options & MonitorReport.Filter_RestrictDatabasesToInstance) == MonitorReport.Filter_RestrictDatabasesToInstance);
            DatabaseSelectionMode = ((options & MonitorReport.Filter_EnableMultipleSelection_Database) == MonitorReport.Filter_EnableMultipleSelection_Database) ? 
                              SelectionMode.Multiple : SelectionMode.Single;

            InstanceSelectionAvailable = ((options & MonitorReport.Filter_Instance) == MonitorReport.Filter_Instance);
            InstanceSelectionMode = ((options & MonitorReport.Filter_EnableMultipleSelection_Instance) == MonitorReport.Filter_EnableMultipleSelection_Instance) ? 
                                               SelectionMode.Multiple : SelectionMode.Single;
            // When this flag is set, instances are limited to the selected machine or machines,
            // depending on the report's filter mode. Otherwise every known instance is offered.
            m_instancesBoundToParent = ((options & MonitorReport.Filter_RestrictInstancesToMachine) == MonitorReport.Filter_RestrictInstancesToMachine);

            MachineSelectionAvailable = ((options & MonitorReport.Filter_Machine) == MonitorReport.Filter_Machine);
            MachinesSelectionMode = ((options & MonitorReport.Filter_EnableMultipleSelection) == MonitorReport.Filter_EnableMultipleSelection) ? 
                                               SelectionMode.Multiple : SelectionMode.Single;

            // initialize default selections thus restrict filtering lists
            if (MachineSelectionAvailable)
            {
                SetDefaultMachineSelection();
            }
            if (InstanceSelectionAvailable)
            {
                InvalidateRelevantInstances();
            }
            if (DatabaseSelectionAvailable)
            {
                InvalidateRelevantDatabases();
            }
        }


        private ReportCategoryViewModel GetCategory(Guid categoryId)
        {
            // First throws when no category has this id, and Reports must already be loaded.
            return Reports.First(cat => cat.Category.Id == categoryId);
        }

        /// <summary>
        /// Starts the process of editing a new report.
        /// </summary>
        public void StartEditNewReport(Guid categoryId)
        {
            // Only one editing session can exist at a time. A second request is ignored until the
            // context is cleaned up by leaving the editing tab.
            if (EditingContext == null)
            {
                EditingContext = new ReportEditingViewModel(GetCategory(categoryId), this);
                ActiveTabIndex = TabReportEditing;
            }
        }

        /// <summary>
        /// Starts the process of editing an existing report.
        /// </summary>
        public void StartEditExistingReport(MonitorReport existing)
        {
            if (EditingContext == null)
            {
                EditingContext = new ReportEditingViewModel(existing, GetCategory(existing.CategoryId), this);
                ActiveTabIndex = TabReportEditing;
            }
        }

        /// <summary>
        /// Cleans up the report metadata editing context.
        /// </summary>
        void CleanupEditingContext()
        {
            if (EditingContext != null)
            {
                EditingContext.Cleanup();
                EditingContext = null;
            }
        }


        /// <summary>
        /// Saves changes to the report definition.
        /// </summary>
        public void SaveReportChanges()
        {
            if (EditingContext == null)
            {
                return;
            }

            if (EditingContext.SaveReportDefinition())
            {
                if (EditingContext.IsNewReport)
                {
                    // New reports are added to their category's collection, which refreshes the
                    // list on its own. Edited reports need the reset below.
                    EditingContext.Category.Reports.Add(EditingContext.EditedReport);
                }
                else
                {
                    // Collection View Source is harsh at interpreting change events when list items
                    // have their properties changed. Setting the report list entirely to 'null'
                    // and back gets all changes to reload.
                    var newSelection = SelectedReport;

                    var reports = Reports;
                    Reports = null;
                    Reports = reports;

                    // Reassigning the selection reapplies the filter options for the edited
                    // report. The setter returns early when the reference is unchanged, so this
                    // takes effect only if the reset cleared it.
                    SelectedReport = newSelection;
                }
            }
        }


        void DeleteReport(MonitorReport report)
        {
            // The report leaves the list only once the server has deleted it; a failure is shown.
            try
            {
                Task.Run(() =>
                {
                    BaseCommunication<ClientCommunication>.Instance.Invoke.DeleteReport(report);
                }).Wait();
            }
            catch (AggregateException ex)
            {
                ErrorMessage = ex.AllNestedMessages();
                return;
            }

            var cat = GetCategory(report.CategoryId);
            cat.Reports.Remove(report);
        }


        string GetExportedReportsDir()
        {
            return FileSystem.MonitorDocumentsFolder;
        }


        ReportParameters GetReportParameters()
        {
            // Without both ends of the time range there are no parameters. GenerateReportAsync
            // then yields a null source, which shows an empty preview and skips the export.
            if (SelectedStartTime == null || SelectedEndTime == null)
            {
                return null;
            }

            // The times are taken as local wall-clock values, and DateTimeOffset applies the local
            // offset for a Local or Unspecified kind.
            var start = new DateTimeOffset(SelectedStartTime.Value);
            var end = new DateTimeOffset(SelectedEndTime.Value);

            var parameters = new ReportParameters(start, end);

            // Each list is passed only if the report enables that filter. Selections left over
            // from a previous report are ignored rather than sent.
            if (SelectedDatabases != null && 
                SelectedReport != null && 
                (SelectedReport.FilterOptions & MonitorReport.Filter_Database) == MonitorReport.Filter_Database)
            {
                foreach (var item in SelectedDatabases)
                {
                    parameters.SelectedDatabases.Add((MonitorDatabase)item);
                }
            }
           
            if (SelectedInstances != null &&
                SelectedReport != null &&
                (SelectedReport.FilterOptions & MonitorReport.Filter_Instance) == MonitorReport.Filter_Instance)
            {
                foreach (var item in SelectedInstances)
                {
                    parameters.SelectedServerInstances.Add((MonitorServer)item);
                }
            }

            if (SelectedMachines != null &&
                SelectedReport != null &&
                (SelectedReport.FilterOptions & MonitorReport.Filter_Machine) == MonitorReport.Filter_Machine)
            {
                foreach (var item in SelectedMachines)
                {
                    parameters.SelectedMachines.Add((MonitorMachine)item);
                }
            }

            return parameters;
        }


        /// <summary>
        /// Asynchronously generates a report based on the provided parameters.
        /// </summary>
        private static Task<ReportSource> GenerateReportAsync(MonitorReport report, ReportParameters parameters)
        {
            // return empty plugin window
            if(report == null || parameters == null)
                return Task.FromResult<ReportSource>(null);

            return Task<ReportSource>.Factory.StartNew(() =>
            {
                var reportNode = Generator.Read(report.Metadata);

                // The callbacks are static members of Generator, so they are set again before
                // every generation so that any reports generated at the same time use the same
                // fetch routines.
                Generator.FetchDataCallback = FetchDataCall;
                Generator.FetchDataAsDictionariesCallback = FetchDataAsDictionariesCall;
                Generator.FetchServerDetailCallback = FetchServerDetailCall;

                var reportDocument = Generator.Generate(reportNode, parameters);

                return new InstanceReportSource { ReportDocument = reportDocument };
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Callback that centralizes data retrieval from the server database for reports.
        /// </summary>
        public static List<Dictionary<string, object>> FetchDataAsDictionariesCall(string sqlQuery, Dictionary<string, object> reportParameters, bool addRowNumber)
        {
            // The argument 120 is passed to InvokeLong for these potentially slow report queries.
            // The same value is used by all three fetch callbacks.
            var fetchdata = BaseCommunication<ClientCommunication>.Instance.InvokeLong(120);
            return fetchdata.FetchDataAsDictionaries(sqlQuery, reportParameters, addRowNumber);
        }

        /// <summary>
        /// Callback that centralizes data retrieval from the server database for reports.
        /// </summary>
        public static List<object[]> FetchDataCall(string sqlQuery, Dictionary<string, object> reportParameters, bool addHeaderRow)
        {
            var fetchdata = BaseCommunication<ClientCommunication>.Instance.InvokeLong(120);
            return fetchdata.FetchData(sqlQuery, reportParameters, addHeaderRow);
        }

        public static object FetchServerDetailCall(MonitorServer server, Guid measurmentId)
        {
            var fetchdata = BaseCommunication<ClientCommunication>.Instance.InvokeLong(120);
            return fetchdata.GetServerDetails(server, measurmentId);
        }

        /// <summary>
        /// Generates a report and exports it into the My Documents folder.
        /// </summary>
        private async Task ExportReportAsync(MonitorReport report, ReportParameters parameters)
        {
            if (SelectedExportFormat != null)
            {
                var format = SelectedExportFormat.Format;

                try
                {
                    IsExporting = true;
                    IsDonePanelVisible = false;

                    ErrorMessage = null;


                    // A preview that is already generated is reused for the export. Every
                    // selection setter clears it, so it matches the current filters.
                    ReportSource source = PreviewerReportSource;
                    if (source == null)
                    {
                        // If the Preview report button was not clicked before this
                        // it seems Telerik takes a while to generate in preparation for export.
                        // If the source was already prepared this is not needed.
                        try
                        {
                            source = await GenerateReportAsync(report, parameters);
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.AllNestedMessages();
                        }
                    }

                    // When generation failed or parameters were missing, source stays null, so no
                    // file is written and the done panel stays hidden.
                    if (source != null)
                    {
                        var exportDir = GetExportedReportsDir();
                        if (!Directory.Exists(exportDir))
                        {
                            Directory.CreateDirectory(exportDir);
                        }

                        // The file name is the report name plus the lower-case format. For
                        // example, report "Summary" exported as PDF becomes "Summary.pdf";
                        // characters not allowed in a file name become "_".
                        // Exporting the same report and format again writes to the same path.
                        var fileName = string.Join("_", report.Name.Split(Path.GetInvalidFileNameChars()));
                        var exportedFile = Path.Combine(exportDir, string.Format("{0}.{1}", fileName, format.ToLower()));

                        // Wait some delay to show progress and "In progress" message
                        await Task.Delay(350);

                        try
                        {
                            Generator.ExportReport(source, format, exportedFile);
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.AllNestedMessages();
                        }

                        // to refresh info in grid
                        ExportedReports = null;
                        // The done panel shows only when the export did not fail.
                        IsDonePanelVisible = ErrorMessage == null;
                    }
                }
                finally
                {
                    IsExporting = false;
                }
            }
        }
     

        ExportedReportViewModel[] LoadExportedReports()
        {
            var dir = GetExportedReportsDir();

            // This lists every file in the documents folder, not only exports. The folder is
            // created only by an export, so before any export there may be none, and no files.
            var paths = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];

            var exportedReports = paths.Select(pathName =>
                new ExportedReportViewModel(Path.GetFileName(pathName), pathName, File.GetLastWriteTime(pathName), this));


            // Newest files come first, ordered by last write time.
            var orderedByDate = exportedReports.OrderByDescending(report => report.Date);

            return orderedByDate.ToArray();
        }
        
        #region Base overrides

        /// <summary>
        /// Cleans up any resources held by this ViewModel.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            CleanupEditingContext();
        }

        #endregion
    }
}
