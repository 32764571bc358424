namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfigureBaselinesDialog.xaml
    /// </summary>
    public partial class ConfigureBaselinesDialog
    {
        /// <summary>
        /// Only loads the XAML; there is no further code-behind logic.
        /// </summary>
        public ConfigureBaselinesDialog()
        {
            InitializeComponent();
        }
    }
}
