using System.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Status, memory settings and alert counts of the server whose charts are shown
    /// </summary>
    public partial class axServerInfoPanel : UserControl
    {
        public axServerInfoPanel()
        {
            InitializeComponent();
        }
    }
}
