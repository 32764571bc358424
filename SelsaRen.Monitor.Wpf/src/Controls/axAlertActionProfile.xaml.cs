using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaRen.Monitor.Wpf.Controls
{
    public partial class axAlertActionProfile : UserControl
    {
        public axAlertActionProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles mouse left button down for content tags.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Event parameters.</param>
        private void Tag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tag = sender as TextBlock;
            actionText.SelectedText += tag.Text;
        }
    }
}
