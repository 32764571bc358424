/*
 * Code-behind for the query-analysis view: after InitializeComponent builds it, a data context
 * change clears all bindings on the control's own dependency properties.
 */
using System.Windows;

namespace SelsaRen.Monitor.Wpf.Views
{
	#region UserControl QueryAnalyzeView

	/// <summary>
	/// Interaction logic for QueryAnalyzeView.xaml
	/// </summary>
	public partial class QueryAnalyzeView
	{
		public QueryAnalyzeView()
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
