namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// Options page for purging monitoring data; its DataContext is a PurgeDataViewModel.
    /// </summary>
    public partial class PurgeDataView
    {
        public PurgeDataView()
        {
            InitializeComponent();
        }
    }
}
