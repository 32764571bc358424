/*
 * Loads the metrics view from XAML and drops every binding held by the control itself whenever a
 * new data context is assigned.
 */
using System.Windows;

namespace SelsaRen.Monitor.Wpf.Views
{
	#region UserControl MetricsView

	/// <summary>
	/// Interaction logic for MetricsView.xaml
	/// </summary>
	public partial class MetricsView
	{
		public MetricsView()
		{
			InitializeComponent();
		}

		#region UserControl_DataContextChanged

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			System.Windows.Data.BindingOperations.ClearAllBindings(this);
		}

		#endregion
	}

	#endregion
}
