/*
 * Handles mouse and load events for the server overview, passing clicks to the shared main view
 * model at ViewModelLocator.Main. A database-name click switches the main tab. Labels behave as
 * links only when their text does not start with "0": hover shows a hand cursor and underline, and
 * a click selects the review-alerts item. Each loaded chart has its alert panel hidden.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using SelsaRen.Monitor.Wpf.Controls;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Views
{
	#region UserControl ServerOverviewView

	/// <summary>
	/// Interaction logic for ServerOverviewView.xaml
	/// </summary>
	public partial class ServerOverviewView
	{
		#region Constructor

		public ServerOverviewView()
		{
			InitializeComponent();
		}

		#endregion

		#region General events

		#region DatabaseName_MouseLeftButtonUp

		private void DatabaseName_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// ElementAt(3) is zero-based, so this picks the fourth tab; it throws if
			// MainControlTabs holds fewer than four.
			ViewModelLocator.Main.SelectedMainControlTab = ViewModelLocator.Main.MainControlTabs.ElementAt(3);
		}

		#endregion

		#region MonitorValueDateChart_Loaded

		private void MonitorValueDateChart_Loaded(object sender, RoutedEventArgs e)
		{
			MonitorValueDateChart chart = sender as MonitorValueDateChart;
            // Hidden, unlike Collapsed, keeps the panel's layout space while not drawing it.
            chart.cntrlAlertPanel.Visibility = Visibility.Hidden;
		}

		#endregion

		#region Label_MouseEnter

		private void Label_MouseEnter(object sender, MouseEventArgs e)
		{
			System.Windows.Controls.Label label = sender as System.Windows.Controls.Label;

			// A label showing 0 gets no link behaviour, while content 12 gives "12" and passes;
			// the test looks only at the first character, so "05" is skipped too. MouseLeave and
			// the click handler repeat this check.
			if (label != null && label.Content != null && !label.Content.ToString().StartsWith("0"))
			{
				label.Cursor = System.Windows.Input.Cursors.Hand;

				if (label.ChildrenOfType<System.Windows.Controls.TextBlock>().FirstOrDefault() != null)
				{
					System.Windows.Controls.TextBlock element = label.ChildrenOfType<System.Windows.Controls.TextBlock>().First();
					element.TextDecorations = TextDecorations.Underline;
				}
			}
		}

		#endregion

		#region Label_MouseLeave

		private void Label_MouseLeave(object sender, MouseEventArgs e)
		{
			System.Windows.Controls.Label label = sender as System.Windows.Controls.Label;

			if (label != null && label.Content != null && !label.Content.ToString().StartsWith("0"))
			{
				label.Cursor = System.Windows.Input.Cursors.Arrow;

				if (label.ChildrenOfType<System.Windows.Controls.TextBlock>().FirstOrDefault() != null)
				{
					System.Windows.Controls.TextBlock element = label.ChildrenOfType<System.Windows.Controls.TextBlock>().First();
					// An empty collection removes the underline set on MouseEnter; the cursor goes
					// back to Arrow, not to any earlier value.
					element.TextDecorations = new TextDecorationCollection();
				}
			}
		}

		#endregion

		#region Label_MouseLeftButtonUp

		private void Label_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.Controls.Label label = sender as System.Windows.Controls.Label;

			if (label != null && label.Content != null && !label.Content.ToString().StartsWith("0"))
			{
				ViewModelLocator.Main.IsReviewAlertsItemSelected = true;
				ViewModelLocator.Main.SelectedHierarchyItem = null;
			}
		}

		#endregion

		#endregion
	}

	#endregion
}
