using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for LogInDialog.xaml
    /// </summary>
    public partial class LogInDialog : RadWindow
    {
        /// <summary>
        /// All sign-in behaviour lives in the XAML; this only loads it.
        /// </summary>
        public LogInDialog()
        {
            InitializeComponent();
        }
    }
}
