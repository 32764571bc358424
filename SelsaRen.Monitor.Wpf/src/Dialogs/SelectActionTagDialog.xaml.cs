namespace SelsaRen.Monitor.Wpf.Dialogs
{
    using Telerik.Windows.Controls;

    public partial class SelectActionTagDialog : RadWindow
    {
        /// <summary>
        /// The XAML sets a SelectActionTagViewModel as DataContext; the caller fills it before ShowDialog.
        /// </summary>
        public SelectActionTagDialog()
        {
            InitializeComponent();
        }
    }
}
