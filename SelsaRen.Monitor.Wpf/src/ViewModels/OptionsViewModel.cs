/*
 * Hosts an options dialog whose pages are two child view models: a purge-data page and a
 * layout-and-colours page. InitializeData builds the pages, and the two commands switch between
 * them. The pages edit values held in the shared ApplicationOptions.Instance singleton. Defaults
 * fills the pages with default values without keeping them in the singleton, while OK writes page
 * values back, saves them and pushes size and colour changes to the open charts. InitializeData
 * must run before the commands, Defaults or OK, since each of them walks OptionsChildViewModels,
 * which stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Options;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class OptionsViewModel : DialogViewModelBase
    {
        #region Constructor
        
        public OptionsViewModel()
        {
            // Makes the dialog's defaults action visible; this class backs that action with its
            // Defaults override.
            IsDefaultsVisible = Visibility.Visible;
        }
        
        #endregion Constructor
        
        #region Properties
        
        /// <summary>
        /// Pages of the dialog in the order they were added; the setter raises no change
        /// notification, so bindings do not see a reassignment.
        /// </summary>
        private List<MonitorViewModelBase> m_optionsChildViewModels;
        public List<MonitorViewModelBase> OptionsChildViewModels
        {
            get { return m_optionsChildViewModels; }
            set
            {
                m_optionsChildViewModels = value;
            }
        }
        
        /// <summary>
        /// Page currently shown; it becomes null if a command looks for a page type that is not in
        /// the list.
        /// </summary>
        private MonitorViewModelBase m_selectedOptionsChildViewModel;
        public MonitorViewModelBase SelectedOptionsChildViewModel
        {
            get { return m_selectedOptionsChildViewModel; }
            set
            {
                m_selectedOptionsChildViewModel = value;
                RaisePropertyChanged(() => SelectedOptionsChildViewModel);
            }
        }
        
        private bool m_isDataPurgingSelected;
        public bool IsDataPurgingSelected
        {
            get { return m_isDataPurgingSelected; }
            set
            {
                m_isDataPurgingSelected = value;
                RaisePropertyChanged(() => IsDataPurgingSelected);
            }
        }
        
        #region RelayCommand
        
        private RelayCommand m_cmdOpenPurgeDataOptions;
        public RelayCommand CmdOpenPurgeDataOptions
        {
            get
            {
                return m_cmdOpenPurgeDataOptions ?? (m_cmdOpenPurgeDataOptions = new RelayCommand(() =>
                {
                    // Matches the exact runtime type, so a subclass of PurgeDataViewModel would
                    // not be found, and SingleOrDefault throws if two pages share the type.
                    SelectedOptionsChildViewModel = OptionsChildViewModels.SingleOrDefault(i => i.GetType() == typeof(PurgeDataViewModel));
                }));
            }
        }
        
        private RelayCommand m_cmdOpenLayoutAndColorsOptions;
        public RelayCommand CmdOpenLayoutAndColorsOptions
        {
            get
            {
                return m_cmdOpenLayoutAndColorsOptions ?? (m_cmdOpenLayoutAndColorsOptions = new RelayCommand(() =>
                {
                    SelectedOptionsChildViewModel = OptionsChildViewModels.SingleOrDefault(i => i.GetType() == typeof(LayoutAndColorsViewModel));
                }));
            }
        }
        
        #endregion RelayCommand
        
        #endregion Properties
        
        #region Methods
        
        /// <summary>
        /// Each call replaces the list with two fresh pages, opens on the purge page and only then
        /// flags the data as initialized.
        /// </summary>
        public override void InitializeData()
        {
            //Initialize base
            base.InitializeData();
        
            OptionsChildViewModels = new List<MonitorViewModelBase>();
        
            var purgeData = new PurgeDataViewModel();
            OptionsChildViewModels.Add(purgeData);
        
            var layoutAndColors = new LayoutAndColorsViewModel();
            OptionsChildViewModels.Add(layoutAndColors);
        
            SelectedOptionsChildViewModel = purgeData;
        
            // Marks the purge page as selected to match SelectedOptionsChildViewModel above; the
            // commands change the shown page but not this flag.
            IsDataPurgingSelected = true;
        
            IsDataInitialized = true;
        }
        
        /// <summary>
        /// Fills the pages with defaults while leaving the stored options as they were:
        /// GetDefaultValues resets the singleton, its values are copied into each page, and Load at
        /// the end restores the saved settings, so the defaults reach storage only through a later
        /// OK.
        /// </summary>
        public override void Defaults(object obj)
        {
            //Clear and reset application options.
            ApplicationOptions.Instance.GetDefaultValues();
        
            foreach (var item in OptionsChildViewModels)
            {
                if (item is PurgeDataViewModel)
                {
                    var purgeData = item as PurgeDataViewModel;
                    // Clearing this flag also sets SelectedDayAutomatic to 30 through that
                    // property's setter, and the line after next then overwrites it with the
                    // default.
                    purgeData.AutomaticPurgingIsSelected = false;
                    purgeData.SelectedDay = ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurge;
                    purgeData.SelectedDayAutomatic = ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurgeAutomatic;
                }
                else if (item is LayoutAndColorsViewModel)
                {
                    //Metric charts
                    var layoutAndColors = item as LayoutAndColorsViewModel;
        
                    //Chart size
                    layoutAndColors.SelectedChartSize = ApplicationOptions.Instance.LayoutOptions.ChartSize;
        
                    //Threshold color
                    layoutAndColors.ChartThresholdColor = ApplicationOptions.Instance.LayoutOptions.ChartThresholdColor;
        
                    // The loop reads indexes 0 to 9 of both colour lists, so each must hold at
                    // least ten entries here; page entries above ten are then removed from the
                    // end, for example 13 entries lose indexes 12, 11 and 10, leaving 10.
                    var listSize = 10;
        
                    for (int i = 0; i < listSize; i++)
                    {
                        layoutAndColors.MetricLineColorList[i].ChartMetricColor = ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList[i];
                    }
        
                    if (layoutAndColors.MetricLineColorList.Count > listSize)
                    {
                        var countColorList = layoutAndColors.MetricLineColorList.Count;
                        for (int i = countColorList - 1; i >= listSize; i--)
                        {
                            layoutAndColors.MetricLineColorList.RemoveAt(i);
                        }
                    }
                }
            }
        
            //Reload application options  to get previous settings
            ApplicationOptions.Instance.Load();
        }
        
        /// <summary>
        /// Writes each page back to ApplicationOptions.Instance, saving after each page, then
        /// closes through base.OK; IsBusy is set for the whole run and is cleared on both exits.
        /// </summary>
        public override void OK(object obj)
        {
            IsBusy = true;
            foreach (var optionsChild in OptionsChildViewModels)
            {
                if (optionsChild is PurgeDataViewModel)
                {
                    var purgeDataViewModel = (optionsChild as PurgeDataViewModel);
                    // Automatic purging off is stored as the sentinel DateTime(1,1,1,1,0,0), which
                    // the PurgeDataViewModel constructor reads back as off, with the automatic day
                    // count reset to 1.
                    if (!purgeDataViewModel.AutomaticPurgingIsSelected)
                    {
                        ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurgeAutomatic = 1;
                        ApplicationOptions.Instance.LayoutOptions.DateOfLastPurging = new DateTime(1, 1, 1, 1, 0, 0);
                        ApplicationOptions.Instance.Save();
                    }
                    else
                    {
                        // A non-null GetErrors result stops OK before base.OK, so the dialog stays
                        // open; the purge page is first in the list, so the layout page is not
                        // written either.
                        if (purgeDataViewModel.GetErrors("SelectedDayAutomatic") != null)
                        {
                            IsBusy = false;
                            return;
                        }
                        // The cast truncates, so 14.8 days is stored as 14.
                        ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurgeAutomatic = (int) purgeDataViewModel.SelectedDayAutomatic.Value;
                        // Any date other than the sentinel makes the next PurgeDataViewModel start
                        // with automatic purging on.
                        ApplicationOptions.Instance.LayoutOptions.DateOfLastPurging = DateTime.Now;
                        ApplicationOptions.Instance.Save();
                    }
                }
                if (optionsChild is LayoutAndColorsViewModel)
                {
                    var layoutAndColorsModel = optionsChild as LayoutAndColorsViewModel;
                    // A resize happens only when the size actually changed, and only if the main
                    // window's current child is a UniversalChartViewModel.
                    if (ApplicationOptions.Instance.LayoutOptions.ChartSize != layoutAndColorsModel.SelectedChartSize)
                    {
                        ApplicationOptions.Instance.LayoutOptions.ChartSize = layoutAndColorsModel.SelectedChartSize;
                        var universalChart = ViewModelLocator.Main.ChildViewModel as UniversalChartViewModel;
                        if (universalChart != null)
                        {
                            universalChart.ChartHeight = universalChart.CalculateChartHeight();
                            universalChart.ChartWidth = universalChart.CalculateChartWidth();
                            foreach (var childViewModel in universalChart.ChildViewModelsDictionary)
                            {
                                // Each dictionary value is cast with as and used directly, so
                                // every value here must be a ChartViewModel.
                                var chartViewModel = childViewModel.Value as Charts.ChartViewModel;
                                //Redraw charts
                                foreach (var dataSerie in chartViewModel.Series)
                                {
                                    //Recalculate y-axis max/min in case y-axis jump changed
                                    chartViewModel.RecalculateYAxisMaxMin(dataSerie);
                                }
                            }
                        }
                    }
        
                    var thresholdColor = ApplicationOptions.Instance.LayoutOptions.ChartThresholdColor;
                    var metricChartColors = ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList;
                    // This query is lazy; it runs when SequenceEqual below enumerates it.
                    var metricLineColors = layoutAndColorsModel.MetricLineColorList.Select(i => i.ChartMetricColor);
                    // SequenceEqual compares count and order, so an added, removed, changed or
                    // reordered colour is a change, as is a different threshold colour.
                    if (thresholdColor != layoutAndColorsModel.ChartThresholdColor || !metricChartColors.SequenceEqual(metricLineColors))
                    {
                        ApplicationOptions.Instance.LayoutOptions.ChartThresholdColor = layoutAndColorsModel.ChartThresholdColor;
        
                        // Copies page colours by index, overwriting existing slots and appending
                        // past the stored count; for example, 10 stored and 12 on the page gives
                        // 10 overwritten and 2 added, while 8 on the page gives 8 overwritten and
                        // then RemoveRange(8, 2) below.
                        for (var i = 0; i < layoutAndColorsModel.MetricLineColorList.Count; i++)
                        {
                            if (ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.Count > i)
                            {
                                ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList[i] = layoutAndColorsModel.MetricLineColorList[i].ChartMetricColor;
                            }
                            else
                            {
                                ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.Add(layoutAndColorsModel.MetricLineColorList[i].ChartMetricColor);
                            }
                        }
        
                        //If user removed one or more chart metric colors
                        if (layoutAndColorsModel.MetricLineColorList.Count < ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.Count)
                        {
                            var countColorsToRemove = ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.Count - layoutAndColorsModel.MetricLineColorList.Count;
                            ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.RemoveRange(layoutAndColorsModel.MetricLineColorList.Count, countColorsToRemove);
                        }
        
                        // Only these three views get the repaint message; receivers must register
                        // for the "ChangeChartColors" token, and the notification text is empty.
                        if (ViewModelLocator.Main.ChildViewModel is UniversalChartViewModel || ViewModelLocator.Main.ChildViewModel is AlertViewModel || ViewModelLocator.Main.ChildViewModel is ServerOverviewViewModel)
                        {
                            Messenger.Default.Send(new NotificationMessage(""), "ChangeChartColors");
                        }
                    }
                    // Saved whether or not anything on this page changed.
                    ApplicationOptions.Instance.Save();
                }
            }
            base.OK(obj);
            IsBusy = false;
        }
        
        #endregion Methods
    }
}
