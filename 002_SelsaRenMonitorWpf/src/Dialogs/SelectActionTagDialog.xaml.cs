namespace SelsaRen.Monitor.Wpf.Dialogs
{
    using Telerik.Windows.Controls;

    public partial class SelectActionTagDialog : RadWindow
    {
        /// <summary>
        /// The window's XAML content is an empty grid.
        /// </summary>
        public SelectActionTagDialog()
        {
            InitializeComponent();
        }
    }
}
