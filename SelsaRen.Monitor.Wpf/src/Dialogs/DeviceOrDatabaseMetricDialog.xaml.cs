using SelsaRen.Monitor.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for DeviceOrDatabaseMetricDialog.xaml
    /// </summary>
    public partial class DeviceOrDatabaseMetricDialog
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of DeviceOrDatabaseMetricDialog
        /// </summary>
        public DeviceOrDatabaseMetricDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// RadWindow closed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rwDeviceMetricConfiguration_Closed(object sender, WindowClosedEventArgs e)
        {
            // The DataContext must be a DeviceOrDatabaseMetricViewModel here; the cast result is
            // used without a check.
            DeviceOrDatabaseMetricViewModel model =
                this.DataContext as DeviceOrDatabaseMetricViewModel;

            // Runs on every close of the RadWindow, so the view model is cleaned up once per
            // dialog closing.
            model.Cleanup();
        } 
        #endregion
    }
}
