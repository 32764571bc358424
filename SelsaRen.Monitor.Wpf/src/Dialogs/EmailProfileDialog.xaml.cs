using SelsaRen.Monitor.Wpf.ViewModels;
using Telerik.Windows.Controls.GridView;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for EmailProfileDialog.xaml
    /// </summary>
    public partial class EmailProfileDialog
    {
        #region Constructors

        /// <summary>
        /// Creates an insatnce of EmailProfileDialog
        /// </summary>
        public EmailProfileDialog()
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
        private void emailProfilesDataView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            // The view model builds the new profile instead of the grid; this only happens when
            // the DataContext is an EmailProfilesViewModel, otherwise the grid inserts its own
            // item.
            if (this.DataContext is EmailProfilesViewModel)
            {
                var ap = this.DataContext as EmailProfilesViewModel;

                ap.CreateNewEmailProfile();
                e.OwnerGridViewItemsControl.SelectedItem = ap.SelectedEmailProfileData;
                // Cancelling stops the grid's own blank row, so the selected view model profile is
                // the only new item.
                e.Cancel = true;
            }
        } 
        #endregion
    }
}
