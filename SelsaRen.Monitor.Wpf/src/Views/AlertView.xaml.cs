using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Views
{
    ///<summary>
    /// Interaction logic for AlertView.xaml
    ///</summary>
    public partial class AlertView
    {
        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AlertView()
        {
            InitializeComponent();
        }

        #endregion

        #region UserControl Callbacks

        /// <summary>
        /// Fires when control is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clear bindings - fix memory leak
            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// Fires when the DataContext of the control changes.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clear bindings - fix memory leak
            if (this.DataContext == null || this.DataContext.GetType() != typeof (AlertViewModel))
            {
                // Runs only when the DataContext is null or its exact type is not AlertViewModel,
                // so a subclass also clears. ClearAllBindings removes only bindings set on this
                // control itself.
                BindingOperations.ClearAllBindings(this);
                // The tree's ItemsSource binding sits on the child control, so it is cleared
                // separately.
                BindingOperations.ClearBinding(alertTreeView, ItemsControl.ItemsSourceProperty);
            }
        }

        #endregion

        #region TreeView Callbacks

        /// <summary>
        /// Fires when the treeview refreshes.
        /// </summary>
        private void alertTreeView_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Reapplied with recycling mode each time a bound value is written back to its source.
            VirtualizingPanel.SetIsVirtualizing(alertTreeView, true);
            VirtualizingPanel.SetVirtualizationMode(alertTreeView, VirtualizationMode.Recycling);
        }

        #endregion
    }
}
