/*
 * Handles the create-new-SMTP-provider click by expanding the nearest Expander above the button in
 * the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// 
    /// </summary>
    public partial class axEmailProfileSettings : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="axEmailProfileSettings"/> class.
        /// </summary>
        public axEmailProfileSettings()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        private void createNewSmtpProvider_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast to RadButton, and ParentOfType walks up from that button to the
            // first Expander it finds.
            var button = sender as RadButton;
            var notificationView = button.ParentOfType<Expander>();
            notificationView.IsExpanded = true;
        }

        #endregion
    }
}
