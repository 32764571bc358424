namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for MaintenancePeriodView.xaml
    /// </summary>
    public partial class MaintenancePeriodView
    {
        public MaintenancePeriodView()
        {
            InitializeComponent();
        }
    }
}
