/*
 * Builds the manage-devices view from XAML; each time its data context changes it clears the
 * bindings on the control's own properties, leaving child elements' bindings alone.
 */
using System.Windows;

namespace SelsaRen.Monitor.Wpf.Views
{

	#region UserControl ManageDevicesView

	/// <summary>
	/// Interaction logic for ManageDevicesView.xaml
	/// </summary>
	public partial class ManageDevicesView
	{
		public ManageDevicesView()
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
