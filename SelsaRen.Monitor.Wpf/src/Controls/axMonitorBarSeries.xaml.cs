using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Wpf.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace SelsaRen.Monitor.Wpf.Controls
{
	/// <summary>
	/// Represents a monitor user control for bar series
	/// </summary>
	public partial class axMonitorBarSeries : UserControl
	{
		/// <summary>
		/// Represents a dependency property that represents a title property
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
			typeof(string), typeof(axMonitorBarSeries), new FrameworkPropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets a title
		/// </summary>
		public string Title
		{
			// The stored value has ToString called on it, so setting Title to null makes this
			// getter throw.
			get { return GetValue(TitleProperty).ToString(); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Represents a dependency property that represents a model to be set to a chart UI control
		/// </summary>
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(object),
			typeof(axMonitorBarSeries), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Represents a chart model property
		/// </summary>
		public object Model
		{
			get { return GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public axMonitorBarSeries()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets called whenever the data point selection changes
		/// </summary>
		private void ChartSelectionBehavior_SelectionChanged(object sender, Telerik.Windows.Controls.ChartView.ChartSelectionChangedEventArgs e)
		{
			// The XAML sets the selection mode to Single, so at most one point is selected. When
			// the selection is cleared, FirstOrDefault returns null and the view model is not
			// notified.
			Telerik.Charting.DataPoint point = barChart.SelectedPoints.FirstOrDefault();
			if (point != null)
			{
				// The view model receives null when the bound item is not a MonitorQueryWaits.
				QueryWaitsViewModel.SelectionChange(point.DataItem as MonitorQueryWaits);
			}
		}

		/// <summary>
		/// Called when the mouse entered the data point
		/// </summary>
		private void BarSeries_MouseEnter(object sender, MouseEventArgs e)
		{
			// The cast assumes this handler is attached only to a BarSeries, as in the XAML. Any
			// other sender leaves series null.
			Telerik.Windows.Controls.ChartView.BarSeries series = sender as Telerik.Windows.Controls.ChartView.BarSeries;
			series.Cursor = Cursors.Hand;
		}
		
		private void BarSeries_ToolTipOpening(object sender, ToolTipEventArgs e)
		{

		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{

		}

		/// <summary>
		/// Sets chart horizontal axis format (date and time) depending on the user culture
		/// </summary>
		private void DateTimeContinuousAxis_Initialized(object sender, EventArgs e)
		{
			var dateTimeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
			// A pattern with no "M" gives -1, and the Substring call below then throws.
			var index = dateTimeFormat.IndexOf("M");
			// monthAndYear keeps the pattern from the month onward, so a day token ("d" or "dd")
			// appears in it only when the day follows the month. For example, "yyyy-MM-dd" leaves
			// "MM-dd" and "M/d/yyyy" leaves "M/d/yyyy", both selecting "MM/dd", while "dd.MM.yyyy"
			// leaves "MM.yyyy" and selects "dd/MM".
			var monthAndYear = dateTimeFormat.Substring(index);
			
			// A "tt" designator marks a 12-hour culture, so labels use hh with AM/PM and otherwise
			// HH. The \n puts the date and the time on separate label lines.
			if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt"))
			{
				if(monthAndYear.Contains("d"))
				{
					if (monthAndYear.Contains("MMM"))
					{
						chartHorizAxis.LabelFormat = "MMM/dd\nhh:mm:ss tt";
					}
					else
					{
						chartHorizAxis.LabelFormat = "MM/dd\nhh:mm:ss tt";
					}
				}
				else
				{
					if (monthAndYear.Contains("MMM"))
					{
						chartHorizAxis.LabelFormat = "dd/MMM\nhh:mm:ss tt";
					}
					else
					{
						chartHorizAxis.LabelFormat = "dd/MM\nhh:mm:ss tt";
					}
				}

			}
			else 
			{
				if (monthAndYear.Contains("d"))
				{
					if (monthAndYear.Contains("MMM"))
					{
						chartHorizAxis.LabelFormat = "MMM/dd\nHH:mm:ss";
					}
					else
					{
						chartHorizAxis.LabelFormat = "MM/dd\nHH:mm:ss";
					}
				}
				else
				{
					if (monthAndYear.Contains("MMM"))
					{
						chartHorizAxis.LabelFormat = "dd/MMM\nHH:mm:ss";
					}
					else
					{
						chartHorizAxis.LabelFormat = "dd/MM\nHH:mm:ss";
					}
				}
			}
		}
	}
}
