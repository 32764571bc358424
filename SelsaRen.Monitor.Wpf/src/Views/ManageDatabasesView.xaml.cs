/*
 * Code-behind for the manage-databases view: it loads its XAML content, and whenever its data
 * context changes it removes every binding set directly on the control itself.
 */
using System.Windows;

namespace SelsaRen.Monitor.Wpf.Views
{

	#region UserControl ManageDatabasesView

	/// <summary>
	/// Interaction logic for ManageDatabasesView.xaml
	/// </summary>
	public partial class ManageDatabasesView
	{
		public ManageDatabasesView()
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
