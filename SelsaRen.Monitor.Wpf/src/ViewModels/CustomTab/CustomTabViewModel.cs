using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data;
using GalaSoft.MvvmLight.Command;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Shared.Scheduler;
using System.Windows;

namespace SelsaRen.Monitor.Wpf.ViewModels.CustomTab
{
    public class CustomTabViewModel : DialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// If a 'Create a new tab section'
        /// is visible on the UI
        /// </summary>
        private bool m_isCreateNewChecked;

        /// <summary>
        /// If a 'Use an existing tab section'
        /// is visible on the UI
        /// </summary>
        private bool m_isUseExistingChecked;

        /// <summary>
        /// The tab is in edit mode
        /// </summary>
        private bool m_isInEditMode;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize an instance of the <see cref="CustomTabViewModel"/> class
        /// </summary>
        public CustomTabViewModel()
        {
            SetTabName();
            FillMeasurementsList();

            // With no hidden custom tabs there is nothing to reuse, so the dialog opens straight
            // in create mode.
            if (ApplicationOptions.Instance.LayoutOptions.HiddenCustomTabs.Count() == 0)
            {
                IsCreateNewChecked = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Contains the name of the tab
        /// </summary>
        private string m_tabName = string.Empty;

        [Required(ErrorMessage = "Tab name is required"), UniqueTabNameValidation(ErrorMessage = "Tab with the same name already exists")]
        public string TabName
        {
            get { return m_tabName; }

            set
            {
                m_tabName = value;
                RaisePropertyChanged(() => TabName);
            }
        }

        /// <summary>
        /// Contains a list of chart captions
        /// </summary>
        private ThreadSafeObservableCollection<string> m_chartsList = new ThreadSafeObservableCollection<string>();

        [ChartMetricsListValidation]
        public ThreadSafeObservableCollection<string> ChartsList
        {
            get { return m_chartsList; }
            set
            {
                m_chartsList = value;
                RaisePropertyChanged(() => ChartsList);
                RaisePropertyChanged(() => IsChartListVisible);
                RaisePropertyChanged(() => DialogHeight);
            }
        }

        public List<CustomTabData> InvisibleTabs
        {
            get
            {
                return ApplicationOptions.Instance.LayoutOptions.HiddenCustomTabs;
            }
        }

        /// <summary>
        /// Contains a caption of the selected chart
        /// </summary>
        private string m_selectedChart = string.Empty;
        public string SelectedChart
        {
            get { return m_selectedChart; }
            set
            {
                m_selectedChart = value;

                RaisePropertyChanged(() => SelectedChart);
                RaisePropertyChanged(() => IsRemoveButtonEnabled);
                RaisePropertyChanged(() => ChartsLinesTitle);
                RaisePropertyChanged(() => IsRightPanelVisible);
                RaisePropertyChanged(() => MeasurementsForChart);
                RaisePropertyChanged(() => MeasurementsList);
            }
        }

        /// <summary>
        /// Contains a dictionary of chart captions and their choosen measurements
        /// </summary>
        private Dictionary<string, ThreadSafeObservableCollection<MonitorMeasurement>> m_chartMeasurementDictionary = new Dictionary<string, ThreadSafeObservableCollection<MonitorMeasurement>>();
        public Dictionary<string, ThreadSafeObservableCollection<MonitorMeasurement>> ChartMeasurementDictionary
        {
            get
            {
                return m_chartMeasurementDictionary;
            }
            set
            {
                m_chartMeasurementDictionary = value;
                RaisePropertyChanged(() => ChartMeasurementDictionary);
            }
        }

        /// <summary>
        /// Returns a ThreadSafeObservableCollection of the choosen measurements for selected chart
        /// </summary>
        public ThreadSafeObservableCollection<MonitorMeasurement> MeasurementsForChart
        {
            get
            {                
                // Falls back to an empty collection for no selection or a chart without
                // measurements; the empty one is new on each read, so items added to it are lost.
                if (SelectedChart != string.Empty && SelectedChart != null && ChartMeasurementDictionary.ContainsKey(SelectedChart))
                {
                    return ChartMeasurementDictionary[SelectedChart];
                }

                return new ThreadSafeObservableCollection<MonitorMeasurement>();
            }
        }

        /// <summary>
        /// Contains all measurements list
        /// </summary>
        private List<MonitorMeasurement> m_measurementsList = new List<MonitorMeasurement>();

        /// <summary>
        /// Returns a List of all measurements without selected ones
        /// </summary>
        public List<MonitorMeasurement> MeasurementsList
        {
            get
            {
                if (SelectedChart != null && ChartMeasurementDictionary.ContainsKey(SelectedChart))
                {
                    // Hides measurements already on the selected chart, so the same one cannot be
                    // added twice through the list.
                    return m_measurementsList.Except(ChartMeasurementDictionary[SelectedChart].ToList()).ToList();
                }
                else
                {
                    return m_measurementsList;
                }
            }
        }

        /// <summary>
        /// Returns a Title in Selected Measurements section
        /// </summary>
        public string ChartsLinesTitle
        {
            get
            {
                return Properties.GuiStrings.AddLinesToChartTitle + SelectedChart;
            }
        }

        /// <summary>
        /// Returns a visibility of chart list
        /// </summary>
        public Visibility IsChartListVisible
        {
            get
            {
                if (ChartsList.Count == 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Returns a state of remove button
        /// </summary>
        public bool IsRemoveButtonEnabled
        {
            get
            {
                return (SelectedChart != string.Empty && SelectedChart != null);                
            }
        }

        /// <summary>
        /// Returns a visibility of right panel
        /// </summary>
        public Visibility IsRightPanelVisible
        {
            get
            {
                if (SelectedChart != string.Empty && SelectedChart != null)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Returns a height of dialog
        /// </summary>
        public double DialogHeight
        {
            get
            {
                // If a 'Create a new tab section' is visible on the UI
                // or a 'Use an existing tab section' with unactive chart list
                if (IsCreateSectionVisible || (IsGridVisible && IsUseExistingChecked && IsChartListVisible == Visibility.Collapsed))
                {
                    return 150;
                }
                // If a 'Use an existing tab section' with unactive chart list
                else if (IsChartListVisible == Visibility.Collapsed)
                {
                    return 170;
                }

                // If all sections are visible
                return 380;
            }
        }

        /// <summary>
        /// A boolean indicating if the 'Create a new tab section' 
        /// is visible on the UI
        /// </summary>
        public bool IsCreateNewChecked
        {
            get
            {
                return m_isCreateNewChecked;
            }
            set
            {
                m_isCreateNewChecked = value;
                RaisePropertyChanged(() => IsGridVisible);
                RaisePropertyChanged(() => IsCreateChartGridVisible);
                RaisePropertyChanged(() => DialogHeight);
                RaisePropertyChanged(() => IsCreateSectionVisible);
                RaisePropertyChanged(() => IsInsertNameVisible);
            }
        }

        /// <summary>
        /// A boolean indicating if the 'Use an existing tab section' 
        /// is visible on the UI
        /// </summary>
        public bool IsUseExistingChecked
        {
            get
            {
                return m_isUseExistingChecked;
            }
            set
            {
                m_isUseExistingChecked = value;
                RaisePropertyChanged(() => IsGridVisible);
                RaisePropertyChanged(() => IsCreateChartGridVisible);
                RaisePropertyChanged(() => IsCreateSectionVisible);
                RaisePropertyChanged(() => DialogHeight);
                RaisePropertyChanged(() => IsInsertNameVisible);
            }
        }

        /// <summary>
        /// A boolean indicating if the grid is visible 
        /// </summary>
        public bool IsGridVisible
        {
            get
            {
                return IsUseExistingChecked || IsCreateNewChecked || IsInEditMode;
            }
        }
        
        /// <summary>
        /// A boolean indicating if the 'Create a new chart' grid is visible 
        /// </summary>
        public bool IsCreateChartGridVisible
        {
            get
            {
                // The same as IsCreateNewChecked || IsInEditMode: the chart grid shows when
                // creating a new tab or editing any tab.
                return ((IsUseExistingChecked && IsInEditMode) || IsCreateNewChecked || (!IsUseExistingChecked && IsInEditMode));
            }
        }

        /// <summary>
        /// A boolean indicating if the 'Create a new tab section' and 'Use an existing tab section' are visible on dialog 
        /// </summary>
        public bool IsCreateSectionVisible
        {
            get
            {
                return (!IsUseExistingChecked && !IsCreateNewChecked && !IsInEditMode);
            }
        }

        /// <summary>
        /// A boolean indicating if the tab is in edit mode 
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return m_isInEditMode;
            }
            set
            {
                m_isInEditMode = value;
                RaisePropertyChanged(() => IsInEditMode);
                RaisePropertyChanged(() => IsCreateSectionVisible);
                RaisePropertyChanged(() => DialogHeight);
                RaisePropertyChanged(() => IsGridVisible);
                RaisePropertyChanged(() => IsCreateChartGridVisible);
                RaisePropertyChanged(() => IsInsertNameVisible);
            }
        }

        /// <summary>
        /// A boolean indicating if the 'Insert tab name' field is visible on dialog 
        /// </summary>
        public bool IsInsertNameVisible
        {
            get
            {
                // The name field shows when editing without the reuse choice, or when creating
                // outside edit mode.
                return ((IsInEditMode && !IsUseExistingChecked) || (!IsInEditMode && IsCreateNewChecked));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets tab name to default name
        /// </summary>
        public void SetTabName()
        {
            if (ApplicationOptions.Instance.LayoutOptions.CustomTabs.Count() == 0)
            {
                TabName = "Custom tab (1)";
            }
            else
            {
                // Takes the first free numbered default name from 1 to 499; if all are taken,
                // TabName keeps its earlier value. With no tabs at all the literal name is used
                // instead of the format string.
                for (int i = 1; i < 500; i++)
                {
                    if (ApplicationOptions.Instance.LayoutOptions.CustomTabs.Where(tab => tab.TabName == string.Format(Properties.GuiStrings.DefaultTabName, i.ToString())).Count() == 0)
                    {
                        TabName = string.Format(Properties.GuiStrings.DefaultTabName, i.ToString());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets chart name to default name
        /// </summary>
        public string SetChartName()
        {
            string name = string.Empty;

            if(ChartsList.Count == 0)
            {
                name = "New chart (1)";
            }
            else
            {
                // Same search as for tab names; if numbers 1 to 499 are all taken, an empty name
                // is returned.
                for (int i = 1; i < 500; i++)
                {
                    if (!ChartsList.Contains(string.Format(Properties.GuiStrings.DefaultChartName, i.ToString())))
                    {
                        name = string.Format(Properties.GuiStrings.DefaultChartName, i.ToString());
                        break;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Fills MeasurementsList
        /// </summary>
        public void FillMeasurementsList()
        {
            // Reports and the listed status, availability and wait measurements are left out, so
            // they cannot be put on a custom chart; the rest are sorted by caption.
            m_measurementsList.AddRange(MainViewModel.GetMeasurementsList().Where(m => !(m.Type == MeasurementType.Report || 
                m.Id == MeasurementGuid.SqlServerAvailability ||
                m.Id == MeasurementGuid.DbDatabaseStatus ||
                m.Id == MeasurementGuid.SqlWaitStats || 
                m.Id == MeasurementGuid.AlwaysOnNodeRoleChange)).OrderBy(measurement => measurement.Caption).ToList());
        }

        /// <summary>
        /// Sorts list by measurement's Caption property
        /// </summary>
        /// <param name="sortAscending">A boolean indicating if the list should be sorted ascending</param>
        public void SortMeasurementsList(bool sortAscending)
        {
            if (sortAscending)
            {
                m_measurementsList = m_measurementsList.OrderBy(measurement => measurement.Caption).ToList();
            }
            else
            {
                m_measurementsList = m_measurementsList.OrderByDescending(measurement => measurement.Caption).ToList();
            }

            RaisePropertyChanged(() => MeasurementsList);
        }

        /// <summary>
        /// Adds selected measurements to the list
        /// </summary>
        /// <param name="itemsCollection">Selected measurements</param>
        public void AddMeasurements(IList itemsCollection)
        {
            ThreadSafeObservableCollection<MonitorMeasurement> selectedMeasurements = new ThreadSafeObservableCollection<MonitorMeasurement>();

            foreach (MonitorMeasurement measurement in itemsCollection)
            {
                selectedMeasurements.Add(measurement);
            }

            // The selected chart is used as a key here, so SelectedChart must not be null when
            // measurements are added.
            if (ChartMeasurementDictionary.ContainsKey(SelectedChart))
            {
                ChartMeasurementDictionary[SelectedChart].AddRange(selectedMeasurements, true);
            }
            else
            {
                ChartMeasurementDictionary.Add(SelectedChart, selectedMeasurements);
            }

            RaisePropertyChanged(() => ChartMeasurementDictionary);
            RaisePropertyChanged(() => MeasurementsForChart);
            RaisePropertyChanged(() => MeasurementsList);
        }

        /// <summary>
        /// Removes selected measurements from the list
        /// </summary>
        /// <param name="itemsCollection">Selected measurements</param>
        public void RemoveMeasurements(IList itemsCollection)
        {
            ThreadSafeObservableCollection<MonitorMeasurement> selectedMeasurements = new ThreadSafeObservableCollection<MonitorMeasurement>();

            foreach (MonitorMeasurement measurement in itemsCollection)
            {
                selectedMeasurements.Add(measurement);
            }

            if (ChartMeasurementDictionary.ContainsKey(SelectedChart))
            {
                ChartMeasurementDictionary[SelectedChart].RemoveRange(selectedMeasurements, true);

                // If a chart no longer contains any measurement
                if (ChartMeasurementDictionary[SelectedChart].Count == 0)
                {
                    // A chart with no measurements loses its dictionary entry, so OK does not save
                    // it as a chart.
                    ChartMeasurementDictionary.Remove(SelectedChart);
                }
                
                RaisePropertyChanged(() => ChartMeasurementDictionary);
                RaisePropertyChanged(() => MeasurementsForChart);
                RaisePropertyChanged(() => MeasurementsList);
            }
        }

        /// <summary>
        /// Sets a Chart title to the new String value if it is valid
        /// </summary>
        /// <param name="newName">New title name</param>
        public void UpdateChartTitle(string newName)
        {
            // Saving a reference to the chart old name.
            string oldName = SelectedChart;

            // Temporarily saving a reference to the chart.
            int index = ChartsList.IndexOf(SelectedChart);

            // Changing selected measurement name with new name.
            ChartsList[index] = newName;
            RaisePropertyChanged(() => ChartsList);

            if (ChartMeasurementDictionary.ContainsKey(oldName))
            {
                // Saving a reference to old measurements list.
                var tempHolder = ChartMeasurementDictionary[oldName];

                // Removing record with old name.
                ChartMeasurementDictionary.Remove(oldName);

                //Adding record with new name.
                ChartMeasurementDictionary.Add(newName, tempHolder);

                RaisePropertyChanged(() => ChartMeasurementDictionary);
            }

            // Set last so the title and measurement bindings read the renamed key.
            SelectedChart = newName;
        }

        #region ViewModel overrides

        /// <summary>
        /// Static, so it is shared by every instance of this dialog; LoadData sets it and OK reads
        /// it in edit mode.
        /// </summary>
        public static string OriginalTabName = string.Empty;

        /// <summary>
        /// Executes when the dialog is confirmed
        /// </summary>
        public override void OK(object obj)
        {
            IsBusy = true;
            // This local list shadows the ChartsList property for the rest of the method; it holds
            // chart data built from the dictionary, so charts without measurements are not saved.
            List<ChartViewModelData> ChartsList = new List<ChartViewModelData>();

            foreach (string chart in ChartMeasurementDictionary.Keys)
            {
                // The chart id is the title with spaces removed, so two titles differing only in
                // spaces give the same id. The two flags are true when at least one measurement
                // has multiple instances or is a gauge.
                ChartViewModelData chartData = new ChartViewModelData(chart.Replace(" ", string.Empty), chart, ChartMeasurementDictionary[chart].Select(o => o.Id).ToArray(),
                    ChartMeasurementDictionary[chart].Where(m => m.HasMultipleInstances).Count() != 0,
                    ChartMeasurementDictionary[chart].Where(o => o.Type == MeasurementType.Gauge).Count() != 0);
                ChartsList.Add(chartData);
            }
            
            if (!IsInEditMode)
            {
                // Options are reloaded before the change and saved after it, so the new tab is
                // added on top of the latest stored layout rather than a stale copy.
                ApplicationOptions.Instance.Load();
                ApplicationOptions.Instance.LayoutOptions.CustomTabs.Add(new CustomTabData(TabName, ChartsList, null));
                ApplicationOptions.Instance.Save();
                ViewModelLocator.Main.AddNewCustomTab(TabName);
                // Saved a second time after the main window adds the tab, so anything
                // AddNewCustomTab changes in the layout options is persisted too.
                ApplicationOptions.Instance.Save();
            }
            else
            {
                bool tabContentChanged = false;

                ApplicationOptions.Instance.Load();

                // Edit mode looks the tab up by the static OriginalTabName set in LoadData, not by
                // TabName, so a rename in this dialog still finds the stored entry; First throws
                // if no tab carries that name after the reload.
                CustomTabData customTab = ApplicationOptions.Instance.LayoutOptions.CustomTabs.Where(tab => tab.TabName == OriginalTabName).First();
                int index = ApplicationOptions.Instance.LayoutOptions.CustomTabs.IndexOf(customTab);

                List<ChartViewModelData> oldChartsList = customTab.TabContent;

                if (OriginalTabName != TabName)
                {
                    customTab.TabName = TabName;
                }

                // The content counts as changed when a chart title or a chart's measurements differ
                // from the stored ones.
                if (oldChartsList.Count() != ChartsList.Count() ||
                    !oldChartsList.OrderBy(o => o.ChartTitle).Zip(ChartsList.OrderBy(o => o.ChartTitle),
                        (o, n) => o.ChartTitle == n.ChartTitle && o.MeasurementGuids.SequenceEqual(n.MeasurementGuids)).All(same => same))
                {
                    tabContentChanged = true;

                    // The stored layout is cleared only when the set of chart titles differs
                    // (different count or different sorted titles); renaming measurements inside
                    // an unchanged set of charts keeps the layout. Example: old titles {A, B}, new
                    // {B, A} keeps it; new {A, C} clears it.
                    if (oldChartsList.Count() != ChartsList.Count() || 
                        !oldChartsList.Select(charts => charts.ChartTitle).OrderBy(title => title).SequenceEqual(ChartsList.Select(charts => charts.ChartTitle).OrderBy(title => title)))
                    {
                        // Resets custom tab layout
                        for (int i = 0; i < customTab.TabLayout.Keys.Count; i++)
                        {
                            string key = customTab.TabLayout.Keys.ElementAt(i);
                            customTab.TabLayout[key] = string.Empty;
                        }
                    }

                    customTab.TabContent = ChartsList.OrderBy(o => o.ChartTitle).ToList();
                }

                // For saving tab if it is hidden
                bool tabHiddenChanged = customTab.IsTabHidden;

                if (customTab.IsTabHidden)
                {
                    customTab.IsTabHidden = false;
                }

                ApplicationOptions.Instance.LayoutOptions.CustomTabs[index] = customTab;
                ApplicationOptions.Instance.Save();

                if (tabHiddenChanged)
                {
                    ViewModelLocator.Main.AddNewCustomTab(customTab.TabName);
                }

                // Passes the name the tab had when loaded, so the main window can find the
                // existing tab even after a rename.
                ViewModelLocator.Main.UpdateCustomTab(OriginalTabName, TabName, tabContentChanged);
            }
         
            IsBusy = false;
            base.OK(obj);
        }
        
        #region ViewModel overrides

        #region Loads the view model data

        /// <summary>
        /// Load data from file
        /// </summary>
        /// <param name="tabName">Tab name</param>
        public void LoadData(string tabName)
        {
            // Reloads options first so the tab content comes from the stored layout; First throws
            // if no custom tab has this name.
            ApplicationOptions.Instance.Load();

            IsInEditMode = true;
            OriginalTabName = tabName;
            TabName = tabName;


            List<ChartViewModelData> chartsList =
                ApplicationOptions.Instance.LayoutOptions.CustomTabs.Where(tab => tab.TabName == tabName).First().TabContent;

            ThreadSafeObservableCollection<String> ChartTitles = new ThreadSafeObservableCollection<String>();

            // This local shadows the property; it is assigned through this below, after every
            // chart is filled, so bindings get one complete dictionary.
            Dictionary<string, ThreadSafeObservableCollection<MonitorMeasurement>> ChartMeasurementDictionary = new Dictionary<string, ThreadSafeObservableCollection<MonitorMeasurement>>();

            foreach (var item in chartsList.OrderBy(o => o.ChartTitle))
            {
                ChartTitles.Add(item.ChartTitle);

                ThreadSafeObservableCollection<MonitorMeasurement> measurementList = new ThreadSafeObservableCollection<MonitorMeasurement>();
                foreach (Guid guid in item.MeasurementGuids)
                {
                    // Each stored id is resolved to a measurement in its stored order; a chart
                    // keeps one dictionary entry even if it has no ids.
                    MonitorMeasurement measurement = MainViewModel.GetMeasurementById(guid);
                    measurementList.Add(measurement);
                }

                ChartMeasurementDictionary.Add(item.ChartTitle, measurementList);
            }

            // Assigned through the setter so the chart list visibility and dialog height refresh
            // together.
            ChartsList = ChartTitles;
            this.ChartMeasurementDictionary = ChartMeasurementDictionary;
        }

        #endregion

        #endregion
        #endregion

        #endregion

        #region Commands

        private RelayCommand m_cmdAddChart;
        public RelayCommand CmdAddChart
        {
            get
            {
                return m_cmdAddChart ?? (m_cmdAddChart = new RelayCommand(() =>
                { 
                    ThreadSafeObservableCollection<String> temp = ChartsList;

                    var newName = SetChartName();
                    temp.Add(newName);
                    // The setter is used instead of only raising ChartsList, so visibility and
                    // dialog height refresh too.
                    ChartsList = temp; // Not only RaisePropertyChanged

                    // Selecting the new chart updates the title built from AddLinesToChartTitle
                    // and shows the right panel.
                    SelectedChart = newName; // Because AddLinesToChartTitle
                }));
            } 
        }

        private RelayCommand m_cmdRemoveChart;
        public RelayCommand CmdRemoveChart
        {
            get
            {
                return m_cmdRemoveChart ?? (m_cmdRemoveChart = new RelayCommand(() =>
                {
                    ThreadSafeObservableCollection<String> temp = ChartsList;

                    var selectedChart = SelectedChart;

                    temp.Remove(selectedChart);

                    ChartMeasurementDictionary.Remove(selectedChart);

                    ChartsList = temp;
                    // Cleared after removal so the right panel hides and the remove button
                    // disables.
                    SelectedChart = null;

                    RaisePropertyChanged(() => ChartMeasurementDictionary);
                }));
            }
        }

        private RelayCommand<IList> m_cmdAddMeasurements;
        public RelayCommand<IList> CmdAddMeasurements
        {
            get
            {
                return m_cmdAddMeasurements ?? (m_cmdAddMeasurements = new RelayCommand<IList>(param =>
                {
                    AddMeasurements(param);
                }));
            }
        }

        private RelayCommand<IList> m_cmdRemoveMeasurements;
        public RelayCommand<IList> CmdRemoveMeasurements
        {
            get
            {
                return m_cmdRemoveMeasurements ?? (m_cmdRemoveMeasurements = new RelayCommand<IList>(param =>
                {
                    RemoveMeasurements(param);
                }));
            }
        }

        #endregion
    }
}
