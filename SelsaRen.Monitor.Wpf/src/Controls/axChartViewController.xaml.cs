/*
 * Serves the control placed in a Grid beside the charts, whose combo boxes, scrollbar hook and
 * interval menu drive the charts and the UniversalChartViewModel in its DataContext. Picking a
 * chart title focuses the matching chart. Moving the parent Grid's scrollbar clears that pick
 * again, except for the first move after a jump, which the cleanComboBox flag skips. Picking a
 * database refills each chart's alert panel. The interval menu saves the loaded span to options
 * and moves the model's selected start. Unloaded stores bindings and unregisters eight names, and
 * Loaded restores both, so the two must stay in step.
 */
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using SelsaRen.Monitor.Wpf.Views.Data;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// 
    /// </summary>
    public partial class axChartViewController : UserControl
    {
		#region Fields
        /// <summary>
        /// Set false after a jump to a chart, so the next scrollbar value change keeps the combo
        /// box selection. bar_ValueChanged sets it true again, so only that one change is skipped.
        /// </summary>
        private bool cleanComboBox;
        /// <summary>
        /// Bindings of this control cleared on unload, set again on the next load
        /// </summary>
        private Dictionary<DependencyProperty, BindingBase> m_unloadedBindings = new Dictionary<DependencyProperty, BindingBase>();
        #endregion
        #region Constructor
		/// <summary>
		/// 
		/// </summary>
        public axChartViewController()
        {
            InitializeComponent();
            InitializeData();
        }
        #region Methods

        public void InitializeData()
        {
        }

        
        #endregion

        private void chartListComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens unless an item is selected and the control's direct parent is a
            // Grid, because the charts are looked up among that Grid's descendants.
            if (sender != null)
                if (chartListComboBox.SelectedItem != null)
                    if (Parent is Grid)
                    {
                        string selectedChartTitle = chartListComboBox.SelectedItem.ToString();
                        var parentPanel = (Grid)Parent;
                        // Matches on the ChartViewModel Header text. If several charts share a
                        // title, the first one found is focused.
                        var chart = parentPanel.ChildrenOfType<MonitorValueDateChart>().Where(c => c.DataContext != null&&(c.DataContext as ChartViewModel).Header == selectedChartTitle ).FirstOrDefault();
                        if (chart != null)
                        {
                            // WPF only moves focus to focusable elements, so Focusable is set
                            // before Focus is called.
                            chart.Focusable = true;
                            cleanComboBox = false;
                            chart.Focus();
                        }
                    }
        }


        

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A control loaded again after an unload gets back its names and bindings, so the
            // next unload finds them.
            if (FindName("restoreToDefaultsButton") == null)
            {
                // Only restoreToDefaultsButton is checked, so all eight names must be registered
                // and unregistered together.
                RegisterName("restoreToDefaultsButton", restoreToDefaultsButton);
                RegisterName("chartListComboBox", chartListComboBox);
                RegisterName("databaseListComboBox", databaseListComboBox);
                RegisterName("chartIntervalPicker", chartIntervalPicker);
                RegisterName("mostLeftArrow", mostLeftArrow);
                RegisterName("leftArrow", leftArrow);
                RegisterName("rightArrow", rightArrow);
                RegisterName("mostRightArrow", mostRightArrow);
            }
            // Bindings stored by UserControl_Unloaded are applied again, then the store is emptied
            // so each one is applied once.
            foreach (var binding in m_unloadedBindings)
            {
                SetBinding(binding.Key, binding.Value);
            }
            m_unloadedBindings.Clear();

            if (Parent is Grid)
            {
                var parentPanel = (Grid)Parent;
                if (parentPanel.Children.Count >= 2)
                {
                    // Child index 1 of the parent Grid is taken as the scrollbar whose movement
                    // clears the chart selection.
                    var bar = parentPanel.Children[1] as ScrollBar;
                    // Removed first, so loading the control again does not add the handler twice.
                    bar.ValueChanged -= bar_ValueChanged;
                    bar.ValueChanged += bar_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Clears the selection only when the flag is true and the selected item has non-empty
        /// text. Setting SelectedItem to null raises SelectionChanged again, which returns early
        /// because nothing is selected.
        /// </summary>
        private void bar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (chartListComboBox != null &&
                                cleanComboBox &&
                                chartListComboBox.SelectedItem != null &&
                                chartListComboBox.SelectedItem.ToString() != String.Empty)
                chartListComboBox.SelectedItem = null;
            cleanComboBox = true;
        }


        /// <summary>
        /// Acts only for database performance views or custom views with databases. It resets the
        /// calendar minimum, shows the left arrows and hides the right ones, then rebuilds every
        /// chart's alert list.
        /// </summary>
        private void databaseListComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UniversalChartViewModel model = DataContext as UniversalChartViewModel;
            if (model != null && (model.IsDatabasePerformance || model.IsCustomViewWithDatabases))
            {
                model.InitializeCalendarMinimumValue();
                InitializeData();
                model.LeftArrowsVisibility = Visibility.Visible;
                model.RightArrowsVisibility = Visibility.Collapsed;

                List<Guid> databaseGuids = new List<Guid>();

                // Collects the ids of all databases listed for model.Server, so alerts raised on
                // any of them count.
                foreach (var dbase in ViewModelLocator.Main.ServerDatabasesDictionary[model.Server])
                    databaseGuids.Add(dbase.Id);

                // This is a deferred query: alerts whose source is the server's parent, the server
                // itself or one of its databases. It runs again each time it is enumerated below.
                var relevantAlerts = ViewModelLocator.Main.Alerts.Where(
                    o => o.SourceId == model.Server.ParentId ||
                         o.SourceId == model.Server.Id || databaseGuids.Contains(o.SourceId));

                // A chart none of whose measurements has an alert is not touched here, so its
                // panel keeps its previous list.
                foreach (var data in model.ChartDataList)
                {
                    // Each chart gets its own list, holding only the alerts of its measurements.
                    List<MonitorAlertView> alertsForMeasurement = new List<MonitorAlertView>();

                    foreach (var measurement in data.MeasurementGuids)
                    {
                        var measurementType = MainViewModel.GetMeasurementTypeById(measurement);
                        if (relevantAlerts.Where(o => o.MeasurementId == measurement).Count() != 0)
                        {

                             // DatabaseThread alerts are narrowed to the selected database. Other
                             // measurement types take every relevant alert, including ones from
                             // the server or from other databases.
                             if (measurementType.Equals(Shared.Scheduler.MeasurementType.DatabaseThread))
                             {
                                 foreach (var alert in
                                        relevantAlerts.Where(
                                            o => o.MeasurementId == measurement && o.SourceId == model.SelectedDatabase.Id))
                                 {
                                     alertsForMeasurement.Add(alert);
                                 }
                             }
                             else
                             {
                                foreach (var alert in relevantAlerts.Where(o => o.MeasurementId == measurement))
                                {
                                    alertsForMeasurement.Add(alert);
                                }
                             }

                            // The charts sit beside this toolbar, so they are searched in its
                            // parent, as the chart jump above does.
                            var charts = (Parent ?? this).ChildrenOfType<MonitorValueDateChart>();
                            // The same growing list is assigned again for each measurement that
                            // has alerts, so after the loop the panel holds the alerts of all of
                            // that chart's measurements.
                            var chart = charts.Where(g => g.DataContext != null && (g.DataContext as ChartViewModel).Header == data.ChartTitle).FirstOrDefault();
                            if (chart != null)
                                chart.cntrlAlertPanel.AlertsForMeasurements = alertsForMeasurement;
                        }

                    }


                }
            }
        }

		/// <summary>
		/// Clearing bindings and unregistering the names lets the control be loaded again under the
		/// same namescope without a duplicate name error. The cleared bindings are kept, and
		/// UserControl_Loaded sets them and the names again.
		/// </summary>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			var localValues = GetLocalValueEnumerator();
			while (localValues.MoveNext())
			{
				// Only local values that come from a binding are kept. Keying by property means a
				// repeated unload overwrites rather than duplicates.
				var binding = BindingOperations.GetBindingBase(this, localValues.Current.Property);
				if (binding != null)
				{
					m_unloadedBindings[localValues.Current.Property] = binding;
				}
			}
			BindingOperations.ClearAllBindings(this);
			UnregisterName("restoreToDefaultsButton");
			UnregisterName("chartListComboBox");
			UnregisterName("databaseListComboBox");
			UnregisterName("chartIntervalPicker");
			UnregisterName("mostLeftArrow");
			UnregisterName("leftArrow");
			UnregisterName("rightArrow");
			UnregisterName("mostRightArrow");
		}

        private void baselineButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The toggle state is read from a per-server dictionary keyed by the server Id as a
            // string, and a missing key means unchecked. When the selection is not a server, the
            // button is left as it is.
            if (ViewModelLocator.Main.SelectedHierarchyItem is ServerHierarchyItem)
            {
                var server = ViewModelLocator.Main.SelectedHierarchyItem as ServerHierarchyItem;
                var serverId = (server.Model as Crd.Api.MonitorServer).Id.ToString();
                baselineButton.IsChecked = ApplicationOptions.Instance.LayoutOptions.AreAllBaselinesShown.ContainsKey(serverId) ?
                    ApplicationOptions.Instance.LayoutOptions.AreAllBaselinesShown[serverId] : false;
            }
        }


        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The tooltip is only ever set here and never cleared, so it stays after the button
            // becomes enabled.
            if (!baselineButton.IsEnabled)
            {
                var stackPanel = sender as StackPanel;
                stackPanel.ToolTip = GuiStrings.BaselinesAreNotConfigured;
            }
        }

        private void intervalMenuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = sender as RadMenuItem;
            var contextMenu = item.ParentOfType<RadContextMenu>();
            // Holds the span of the item checked before this click: 30, 720, 1440 or 10080
            // minutes, or 0 if none is checked or its header is unknown.
            int lastIntervalMinutes = 0;

            if (contextMenu != null)
            {
                // Every item in the menu is unchecked. This handler never checks the clicked item
                // itself.
                foreach (var i in contextMenu.ChildrenOfType<RadMenuItem>())
                {
                    if(i.IsChecked)
                        switch (i.Header.ToString())
                        {
                            case "30 minutes":
                                lastIntervalMinutes = 30;
                                break;
                            case "12 hours":
                                lastIntervalMinutes = 720;
                                break;
                            case "24 hours":
                                lastIntervalMinutes = 1440;
                                break;
                            case "7 days":
                                lastIntervalMinutes = 10080;
                                break;
                        }
                    i.IsChecked = false;
                }
            }

            // Headers are compared as literal text, the same four used by intervalMenuItem_Loaded.
            // An unknown header leaves the option unchanged, but it is still saved.
            switch (item.Header.ToString())
            {
                case "30 minutes":
                    ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes = 30;
                    break;
                case "12 hours":
                    ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes = 720;
                    break;
                case "24 hours":
                    ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes = 1440;
                    break;
                case "7 days":
                    ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes = 10080;
                    break;
            }
            ApplicationOptions.Instance.Save();

            var model = DataContext as UniversalChartViewModel;
            // The grouping interval is recomputed from the newly saved span before the start date
            // is derived.
            model.SetGroupingInterval();

            DateTimeOffset selectedDate = new DateTimeOffset();
            var filter = new DateFilter();

            if (ApplicationOptions.Instance.GeneralOptions.HistoryDate != DateTime.MinValue)
            {
                var minValue = ApplicationOptions.Instance.GeneralOptions.HistoryDate;
                // Keeps HistoryDate plus the old span as the end point and subtracts the new span.
                // For example, a HistoryDate of 10:00 with an old span of 30 and a new span of 720
                // minutes gives 22:30 the day before. Converting the DateTime to DateTimeOffset
                // takes its offset from the DateTime's Kind.
                selectedDate = (DateTimeOffset)minValue.Add(new TimeSpan(0, lastIntervalMinutes, 0)).Subtract(new TimeSpan(0, ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes, 0));
            }
            else
            {
                // With no history date, the window simply ends now: a 1440-minute span starts 24
                // hours ago.
                selectedDate = DateTimeOffset.Now.Subtract(new TimeSpan(0, ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes, 0));
            }

            // Collapsed right arrows mark that the newest data is already in view.
            if (model.RightArrowsVisibility == Visibility.Collapsed)
            {
                model.CurrentDataAlreadyShown = true;
            }

            // The flag is set before SelectedValue, so it is already true when the new start is
            // assigned.
            model.IsIntervalChanged = true;
            model.SelectedValue = selectedDate;
        }

        private void intervalMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            var item = sender as RadMenuItem;
            switch (item.Header.ToString())
            {
                case "30 minutes":
                    // Checks only the item whose span equals the saved option. With any other
                    // saved value, no item is checked.
                    if(ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes == 30)
                        item.IsChecked = true;
                    break;
                case "12 hours":
                    if (ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes == 720)
                        item.IsChecked = true;
                    break;
                case "24 hours":
                    if (ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes == 1440)
                        item.IsChecked = true;
                    break;
                case "7 days":
                    if (ApplicationOptions.Instance.GeneralOptions.ChartValuesLoadedInMinutes == 10080)
                        item.IsChecked = true;
                    break;
            }
        }

        private void RadDropDownButton_DropDownOpening(object sender, RoutedEventArgs e)
        {
            var model = DataContext as UniversalChartViewModel;

            // Each button is disabled when its span reaches back before CalendarMinimumValue. For
            // example, a minimum 30 hours ago disables only the 7-day button. Nothing here enables
            // the buttons again.
            if (DateTimeOffset.Now - model.CalendarMinimumValue < new TimeSpan(7,0,0,0))
                filterButton7.IsEnabled = false;
            if (DateTimeOffset.Now - model.CalendarMinimumValue < new TimeSpan(1, 0, 0, 0))
                filterButton24.IsEnabled = false;
            if (DateTimeOffset.Now - model.CalendarMinimumValue < new TimeSpan(12, 0, 0))
                filterButton12.IsEnabled = false;
        }
    }
    #endregion
}
