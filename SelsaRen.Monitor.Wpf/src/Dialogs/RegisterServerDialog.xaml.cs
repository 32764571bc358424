using Telerik.Windows.Controls;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    /// <summary>
    /// Registers a SQL Server instance with the monitoring service
    /// </summary>
    public partial class RegisterServerDialog : RadWindow
    {
        public RegisterServerDialog()
        {
            InitializeComponent();
            DataContext = new ViewModelLocator().RegisterServer;
        }
    }
}
