/*
 * Code-behind for the custom metric dialog. When the Telerik grid starts adding a row, the view
 * model creates the new metric instead. That metric is then selected, and the grid's own insert is
 * cancelled.
 */
using SelsaRen.Monitor.Wpf.ViewModels.CustomMetric; using Telerik.Windows.Controls.GridView; namespace SelsaRen.Monitor.Wpf.Dialogs {
    /// <summary>
    /// Interaction logic for CustomMetricDialog.xaml
    /// </summary>
    public partial class CustomMetricDialog
    {
        #region Constructors

        /// <summary>
        /// Creates an instace of CustomMetricDialog
        /// </summary>
        public CustomMetricDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        private void customMetricGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            CustomMetricViewModel vm = this.DataContext as CustomMetricViewModel;

            // If IsListFilled is false, e.Cancel stays unset and the grid goes on with its own
            // new-item insertion.
            if (vm.IsListFilled)
            {
                vm.CreateNewCustomMetric();
                e.OwnerGridViewItemsControl.SelectedItem = vm.SelectedCustomMetric;
                e.Cancel = true;
            }
        } 
        #endregion
    }
}
