using Telerik.Windows.Controls;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Host and port of the monitoring service
    /// </summary>
    public partial class LocateServiceDialog : RadWindow
    {
        public LocateServiceDialog()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().LocateService;
        }
    }
}
