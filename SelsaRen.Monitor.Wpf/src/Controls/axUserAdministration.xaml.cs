/*
 * Hosts the user administration grid. When the grid starts adding a row, the handler creates the
 * new user through the view model instead of letting the grid insert its own item.
 */
using System.Windows.Controls;
using SelsaRen.Monitor.Wpf.ViewModels;
using Telerik.Windows.Controls.GridView;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axUserAdministration.xaml
    /// </summary>
    public partial class axUserAdministration : UserControl
    {
        public axUserAdministration()
        {
            InitializeComponent();
        }

        private void usersDataView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            // With a UserAdministrationViewModel, the new user is selected in the grid and the
            // grid's own insert is cancelled. With any other DataContext, the grid's default add
            // goes ahead.
            if (DataContext is UserAdministrationViewModel)
            {
                UserAdministrationViewModel vm = DataContext as UserAdministrationViewModel;

                vm.CreateNewUser();

                e.OwnerGridViewItemsControl.SelectedItem = vm.SelectedUserData;
                e.Cancel = true;
            }
        }
    }
}
