using System.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axSmtpSettings.xaml
    /// </summary>
    public partial class axSmtpSettings : UserControl
    {
        /// <summary>
        /// Only initializes the XAML; its fields are bound to an SmtpSettingsData.
        /// </summary>
        public axSmtpSettings()
        {
            InitializeComponent();
        }
    }
}
