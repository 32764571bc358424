using SelsaRen.Monitor.Wpf.ViewModels;
using Telerik.Windows.Controls.GridView;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for AlertActionProfileDialog.xaml
    /// </summary>
    public partial class AlertActionProfileDialog
    {
        #region Constructors

        /// <summary>
        /// Creates an insatnce of AlertActionProfileDialog
        /// </summary>
        public AlertActionProfileDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Adding new data item event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void actionProfilesDataView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            // The view model builds the new profile instead of the grid; this only happens when
            // the DataContext is an AlertActionProfileViewModel, otherwise the grid inserts its
            // own item.
            if (this.DataContext is AlertActionProfileViewModel)
            {
                var ap = this.DataContext as AlertActionProfileViewModel;

                ap.CreateNewActionProfile();
                e.OwnerGridViewItemsControl.SelectedItem = ap.SelectedActionProfileData;
                // Cancelling stops the grid's own blank row, so the selected view model profile is
                // the only new item.
                e.Cancel = true;
            }
        } 
        #endregion

    }
}
