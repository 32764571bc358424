using System.Windows.Input;
using SelsaRen.Monitor.Wpf.Helpers;

namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ManageServersView.xaml
    /// </summary>
    public partial class ManageServersView
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ManageServersView()
        {
            InitializeComponent();
        }

        #endregion

        #region Controls callbacks

        /// <summary>
        /// The tunnelling preview event lets wheel input be handed to the enclosing control before
        /// the tree handles it for its own scrolling.
        /// </summary>
        private void configTreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Fire scroll event on parent
            UserControlHelper.FireWheelEventOnParentControl(sender, e);
        }

        /// <summary>
        /// Fires when a node is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void configTreeView_Selected(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // When an item is selected, place the focus
            // on the treeview control.
            configTreeView.Focus();               
        }

        #endregion
    }
}
