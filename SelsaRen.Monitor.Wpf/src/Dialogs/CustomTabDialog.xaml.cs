/*
 * Code-behind for a dialog that builds custom tabs. Charts can be renamed in place, the available
 * measurements can be searched and sorted, and measurements move between the available and
 * selected lists by drag and drop. Most actions go to the CustomTabViewModel held in DataContext.
 * A search overwrites measurementsList.ItemsSource with a plain filtered list, which breaks its
 * binding. m_isUnbinded records this, and ResetSearchBoxAndBinding later restores the binding and
 * the italic placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels.CustomTab;
using SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data;
using SelsaRen.Monitor.Crd.Api;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    public partial class CustomTabDialog
    {
        /// <summary>
        /// Starts true, so the first sort click calls SortMeasurementsList with sortAscending
        /// false.
        /// </summary>
        private bool m_listSortedAscending = true;
        /// <summary>
        /// Set when a search assigns a filtered list straight to ItemsSource.
        /// ResetSearchBoxAndBinding rebinds only while this is true, then clears it.
        /// </summary>
        private bool m_isUnbinded = false;

        public CustomTabDialog(string selectedTab = null)
        {
            InitializeComponent();
            // With a tab name, that tab's data is loaded right after InitializeComponent.
            // DataContext must already hold a CustomTabViewModel at that point. With null, nothing
            // is loaded here.
            if (selectedTab != null)
            {
                CustomTabViewModel model = this.DataContext as CustomTabViewModel;


                model.LoadData(selectedTab);
            }
        }
        
        private void axRenamingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void axRenamingTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            axRenamingTextBlock renaming = sender as axRenamingTextBlock;
            CustomTabViewModel model = this.DataContext as CustomTabViewModel;

            // Only the title matching SelectedChart enters edit mode. Clicking another chart's
            // title leaves it read-only.
            if (renaming.Text == model.SelectedChart)
            {
                renaming.IsInEditMode = true;
            }
        }

        private void axRenamingTextBlock_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                axRenamingTextBlock renaming = sender as axRenamingTextBlock;

                // The title reaches the view model only when it is non-empty and differs from
                // OldText. Other keys, empty text or unchanged text are ignored.
                if (renaming.Text != String.Empty && renaming.Text != renaming.OldText)
                {
                    CustomTabViewModel model = this.DataContext as CustomTabViewModel;
                    model.UpdateChartTitle(renaming.Text);
                }
            }
        }

        private void axRenamingTextBlock_LostFocus(object sender, RoutedEventArgs e)
        {
            axRenamingTextBlock renaming = sender as axRenamingTextBlock;

            // Leaving the box commits a rename by the same rule as pressing Return.
            if (renaming.Text != String.Empty && renaming.Text != renaming.OldText)
            {
                CustomTabViewModel model = this.DataContext as CustomTabViewModel;

                model.UpdateChartTitle(renaming.Text);
            }
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (searchTextBox.Text == String.Empty)
            {
                // Only the placeholder is restored here. Setting it raises TextChanged, whose else
                // branch calls ResetSearchBoxAndBinding(false, true) to rebind if needed.
                ResetSearchBoxAndBinding(true, false);
            }
        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the placeholder raises TextChanged with empty text, which rebinds the full
            // list; a typed search stays.
            if (searchTextBox.Text == GuiStrings.SearchTextBoxText)
            {
                searchTextBox.Text = String.Empty;
            }
            // Typed text shows upright, while the placeholder is set in italics by
            // ResetSearchBoxAndBinding.
            searchTextBox.FontStyle = FontStyles.Normal;
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A real search term keeps measurements whose Caption contains it, ignoring case,
            // sorted by Caption. For example, "cpu" keeps "CPU Time" and "Total cpu". The query is
            // run once for the count and again for the list, and no match yields a new empty list.
            if (searchTextBox.Text != String.Empty && searchTextBox.Text != GuiStrings.SearchTextBoxText)
            {
                CustomTabViewModel model = this.DataContext as CustomTabViewModel;
                measurementsList.ItemsSource =
                    model.MeasurementsList.Where(
                        measurement => measurement.Caption.ToUpper().Contains(searchTextBox.Text.ToUpper())).OrderBy(measurement => (measurement.Caption)).ToList().Count == 0
                        ? new List<MonitorMeasurement>()
                        : model.MeasurementsList.Where(
                            measurement =>
                                measurement.Caption.ToUpper().Contains(searchTextBox.Text.ToUpper())).OrderBy(
                                    measurement => (measurement.Caption)).ToList();

                // Assigning ItemsSource removed the binding, so this flag lets a later reset
                // restore it.
                m_isUnbinded = true;
                
            }
            else
            {
                // Empty text or the placeholder rebinds the full list but leaves the box text
                // unchanged.
                ResetSearchBoxAndBinding(false, true);
            }
        }

        private void RadButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on an empty list neither sort nor flip the stored direction. Otherwise each
            // click alternates descending and ascending.
            if (measurementsList.Items.Count != 0)
            {
                CustomTabViewModel model = this.DataContext as CustomTabViewModel;

                if (m_listSortedAscending)
                {
                    model.SortMeasurementsList(sortAscending: false);
                    m_listSortedAscending = false;
                }
                else
                {
                    model.SortMeasurementsList(sortAscending: true);
                    m_listSortedAscending = true;
                }
            }
        }

        private void chartListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching charts clears any search and rebinds the full list.
            ResetSearchBoxAndBinding(true, true);
        }

        private void addButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This fires only when the list holds exactly one item and it is selected, as after a
            // search that matched a single measurement. The search is then cleared and the full
            // list rebound.
            if (measurementsList.Items.Count == 1 && measurementsList.SelectedItem == measurementsList.Items[0])
            {
                ResetSearchBoxAndBinding(true, true);
            }
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double _screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double _screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            double _windowWidth = this.ActualWidth;
            double _windowHeight = this.ActualHeight;
            // Recentres the window on the primary screen whenever the panel resizes. For example,
            // a 1920x1080 screen and an 800x600 window give Left 560 and Top 240.
            this.Left = (_screenWidth / 2) - (_windowWidth / 2);
            this.Top = (_screenHeight / 2) - (_windowHeight / 2);
        }

        private void measurementsList_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A drag starts only while the left button is held and the press is not on a Thumb,
            // such as a scroll bar's, so scrolling does not start a drag.
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource.GetType().ToString() != "System.Windows.Controls.Primitives.Thumb")
            {
                System.Collections.IList items = this.measurementsList.SelectedItems;

                if (items != null)
                {
                    // Only the target list accepts the drop, so releasing over the source list
                    // does nothing. DoDragDrop returns when the drag ends.
                    this.selectedMeasurementsList.AllowDrop = true;
                    this.measurementsList.AllowDrop = false;
                    DragDrop.DoDragDrop(this.measurementsList, items, DragDropEffects.Move);
                }
            }
        }

        private void selectedMeasurementsList_Drop(object sender, DragEventArgs e)
        {
            // The data is read under the full type name of the SelectedItems collection given to
            // DoDragDrop. An object passed without a format is stored under its type name.
            System.Collections.IList droppedData = e.Data.GetData("System.Windows.Controls.SelectedItemCollection") as System.Collections.IList;

            CustomTabViewModel model = this.DataContext as CustomTabViewModel;
            model.AddMeasurements(droppedData);

            // Drop stays off on both lists until the next drag enables it on its target.
            selectedMeasurementsList.AllowDrop = false;
            measurementsList.AllowDrop = false;
        }

        private void measurementsList_Drop(object sender, DragEventArgs e)
        {
            System.Collections.IList droppedData = e.Data.GetData("System.Windows.Controls.SelectedItemCollection") as System.Collections.IList;

            CustomTabViewModel model = this.DataContext as CustomTabViewModel;
            // Dropping onto the available list removes the dragged items from the selected
            // measurements.
            model.RemoveMeasurements(droppedData);

            measurementsList.AllowDrop = false;
            selectedMeasurementsList.AllowDrop = false;
        }
        
        private void selectedMeasurementsList_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource.GetType().ToString() != "System.Windows.Controls.Primitives.Thumb")
            {
                System.Collections.IList items = this.selectedMeasurementsList.SelectedItems;

                if (items != null)
                {
                    // Mirror of the other drag: only the available list accepts this drop, which
                    // removes the dragged items.
                    this.measurementsList.AllowDrop = true;
                    this.selectedMeasurementsList.AllowDrop = false;
                    DragDrop.DoDragDrop(this.selectedMeasurementsList, items, DragDropEffects.Move);
                }
            }
        }

        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CustomTabViewModel model = this.DataContext as CustomTabViewModel;
            // Choosing another tab reloads the view model with that tab's name. The selected item
            // must be a CustomTabData.
            model.LoadData(((sender as RadComboBox).SelectedItem as CustomTabData).TabName);
        }

        /// <summary>
        /// resetSearchBox restores the placeholder and italics. resetBinding rebinds only if a
        /// search left the list unbound.
        /// </summary>
        public void ResetSearchBoxAndBinding(bool resetSearchBox, bool resetBinding)
        {
            if (resetSearchBox)
            {
                searchTextBox.Text = GuiStrings.SearchTextBoxText;
                searchTextBox.FontStyle = FontStyles.Italic;
            }

            if (resetBinding && m_isUnbinded)
            {
                // The binding has no Source, so MeasurementsList resolves against the list's
                // DataContext. This re-establishes the binding that the filtered list replaced.
                Binding binding = new Binding();
                binding.NotifyOnSourceUpdated = true;
                binding.Path = new PropertyPath("MeasurementsList");
                this.measurementsList.SetBinding(ListBox.ItemsSourceProperty, binding);
                m_isUnbinded = false;
            }
        }
        
    }
}
