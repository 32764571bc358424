/*
 * Code-behind for a Telerik RadWindow dialog whose content comes from XAML.
 */
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Dialogs
{
    public partial class OptionsDialog : RadWindow
    {
        public OptionsDialog()
        {
            InitializeComponent();
        }
    }
}
