/*
 * Code-behind for a dashboard view in which clicking a count label in a summary area selects the
 * grid rows flagged at that alert level, and the selection clears itself two seconds later. The
 * medium and high click handlers follow the same path. Each clears the selection, replaces the
 * grid's cell style, and reads the metric caption from the first Label in the clicked label's
 * parent Grid. It then filters the view model's DashboardData by comparing one column to an alert
 * image path, adds the matches to SelectedItems, and calls Start. Start arms a DispatcherTimer
 * whose tick clears the selection and stops that timer. Mouse enter and leave handlers give labels
 * not starting with "0" a hand cursor and an underline.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.ViewModels.Dashboard.Data;
using Telerik.Windows.Controls;
using System.Windows.Threading;
using Label = System.Windows.Controls.Label;

namespace SelsaRen.Monitor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for DashboardView.xaml
	/// </summary>
	public partial class DashboardView : UserControl
	{
        /// <summary>
        /// Timer used for deselct grid rows
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardView" /> class.
        /// </summary>
		public DashboardView()
        {
			// Loads the XAML, which creates dashboardGridView and wires the label and
			// DataContextChanged handlers used below.
			InitializeComponent();            
		}

        /// <summary>
        /// Handles the DataContextChanged event of the UserControl control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // ClearAllBindings removes the bindings set on this UserControl itself, not those on
            // its child elements, and it runs on every DataContext change, including the first
            // assignment.
            BindingOperations.ClearAllBindings(this);  
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the LabelMedium control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void LabelMedium_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // deselect all rows           
            dashboardGridView.SelectedItems.Clear();                

            // The label's content is the count of flagged rows as text, so a label showing "0"
            // skips the selection step below.
            var label = sender as Label;
            var content = label.Content.ToString();

            // highlight selected row
            Style style = new Style { TargetType = typeof(DataGridCell) };
            // While a cell is selected, this trigger paints it RGB(226,226,226) with black text
            // and no border. It is assigned to CellStyle before any rows are added, and it
            // replaces the style even when the count is "0".
            Trigger trigger = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            trigger.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 226, 226))));
            trigger.Setters.Add(new Setter(DataGridCell.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0,0))));
            trigger.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0)));

            style.Triggers.Add(trigger);
            dashboardGridView.CellStyle = style;
            
            // Only an exact "0" is skipped: "0" selects nothing, while "3" goes on to match rows.
            if (content != "0")
            {
                var dataContext = this.DataContext as DashboardViewModel;
                // The count label and its caption label are looked up as siblings in the same
                // Grid, with the caption at child index 0, for example "CPU".
                var parentGrid = label.Parent as Grid;
                       
                 if ((parentGrid != null))
                 {
                    var label2 = parentGrid.Children[0] as Label;
                    if ((label2 != null))
                    {
                        // Each caption picks one DashboardTableData column. These columns hold
                        // alert icon paths rather than numbers, so a row matches when its column
                        // equals the medium shield path. A caption not listed selects nothing, but
                        // the timer is still started.
                        switch (label2.Content.ToString())
                        {
                            // Rows count as offline when ServerStatus is anything but exactly
                            // "ONLINE". Each matching row rebuilds the style with a lighter
                            // RGB(240,240,240) background and reassigns CellStyle, so offline rows
                            // show a paler highlight than the other metrics. With no offline rows,
                            // the 226 gray style set above stays.
                            case "Offline instances":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.ServerStatus != "ONLINE"))
                                {                                   
                                    Style styleHighOffline = new Style { TargetType = typeof(DataGridCell) };
                                    Trigger triggerHighOffline = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
                                    triggerHighOffline.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240))));
                                    triggerHighOffline.Setters.Add(new Setter(DataGridCell.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))));
                                    triggerHighOffline.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0)));
                                    styleHighOffline.Triggers.Add(triggerHighOffline);
                                    dashboardGridView.CellStyle = styleHighOffline;

                                    dashboardGridView.SelectedItems.Add(obj);                                   
                                }
                                break;
                            // Selects rows whose CPUQueueLength shows the medium shield icon. Each
                            // match is added to SelectedItems, so several rows can be highlighted
                            // at once.
                            case "CPU":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.CPUQueueLength == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);                                    
                                }
                                break;
                            case "Memory":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.AvailableMemory == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);                                    
                                }
                                break;
                            case "Disk - read time":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.DiskReadTIme == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Disk - write time":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.DiskWriteTIme == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Lock requests":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.LockRequests == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Deadlocks":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.Deadlocks == "..\\Images\\Alerts\\Shield_Medium.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;                                    
                        }
                        // The two-second clear is armed whether or not any row matched, so the
                        // cell style set above stays in place either way.
                        Start();                        
                    }
                 }
            }                       
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the LabelHigh control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void LabelHigh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // deselect all rows           
            dashboardGridView.SelectedItems.Clear();         

            // Mirrors the medium handler, but compares against the high shield path. It has no
            // "Offline instances" case, so clicking that row's high label only resets the
            // selection and starts the timer.
            var label = sender as Label;
            var content = label.Content.ToString();

            // highlight selected row
            Style style = new Style { TargetType = typeof(DataGridCell) };
            Trigger trigger = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            trigger.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 226, 226))));
            trigger.Setters.Add(new Setter(DataGridCell.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))));
            trigger.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0)));

            style.Triggers.Add(trigger);
            dashboardGridView.CellStyle = style;

            // As in the medium handler, a count of exactly "0" stops here after the selection is
            // cleared and the style is replaced.
            if (content != "0")
            {
                var dataContext = this.DataContext as DashboardViewModel;
                var parentGrid = label.Parent as Grid;
                if ((parentGrid != null))
                {
                    var label2 = parentGrid.Children[0] as Label;
                    if ((label2 != null))
                    {
                        switch (label2.Content.ToString())
                        {                     
                            // Matches rows whose CPUQueueLength equals the high shield path. A row
                            // with the medium icon is not selected here.
                            case "CPU":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.CPUQueueLength == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Memory":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.AvailableMemory == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Disk - read time":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.DiskReadTIme == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Disk - write time":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.DiskWriteTIme == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Lock requests":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.LockRequests == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                            case "Deadlocks":
                                foreach (DashboardTableData obj in dataContext.DashboardData.Where(obj => obj.Deadlocks == "..\\Images\\Alerts\\Shield_High.png"))
                                {
                                    dashboardGridView.SelectedItems.Add(obj);
                                }
                                break;
                        }
                        Start();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of the Label control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {            
            // The hover cue uses StartsWith("0") while the click handlers compare for equality
            // with "0": content "0" gets no cue and selects nothing, while "12" gets both.
            var control = sender as Label;
            if (control != null)
            {
                if (!control.Content.ToString().StartsWith("0"))
                {
                    control.Cursor = Cursors.Hand;
                    // ChildrenOfType is a Telerik extension that searches the label's visual tree
                    // for TextBlock elements, and First takes the first one found to carry the
                    // underline.
                    TextBlock myText = control.ChildrenOfType<TextBlock>().First();
                    if (myText != null)
                    {
                        myText.TextDecorations = System.Windows.TextDecorations.Underline;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the MouseLeave event of the Label control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {            
            // Undoes what Label_MouseEnter applied, using the same StartsWith("0") test so the two
            // handlers act on the same labels.
            var control = sender as Label;
            if (control != null)
            {
                if (!control.Content.ToString().StartsWith("0"))
                {
                    control.Cursor = Cursors.Arrow;
                    TextBlock myText = control.ChildrenOfType<TextBlock>().First();
                    if (myText != null)
                    {
                        // Assigning an empty TextDecorationCollection removes the underline added
                        // on mouse enter.
                        myText.TextDecorations = new TextDecorationCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Starts timer which will deselect rows after 2 seconds
        /// </summary>
        public  void Start()
        {
            // Every call creates a new timer and overwrites the field, and an earlier timer still
            // fires on its own schedule. If a second click comes 1.5 seconds after the first, the
            // first timer clears the new selection about 0.5 seconds later.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            // The tick handler is attached once per new timer, so each timer raises timer_Tick
            // only for itself.
            timer.Tick += new EventHandler(timer_Tick);            
            timer.Start();            
        } 

        /// <summary>
        /// Handles the Tick event of the timer control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Only the selection is cleared. The cell style chosen by the last click stays on the
            // grid until the next click replaces it.
            dashboardGridView.SelectedItems.Clear();
            // Stopping the ticking timer right after its first tick makes it a one-shot, two-second
            // delay.
            ((DispatcherTimer)sender).Stop();
        }  
	}
}
