using System;
using System.Windows.Controls;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.ViewModels;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for DeviceOrDatabaseConfigTable.xaml
    /// </summary>
    public partial class DeviceOrDatabaseConfigTable
    {
        public DeviceOrDatabaseConfigTable()
        {
            InitializeComponent();
        }

        // Event to open Email/Action profile dialog when creating a new profile
        private void RadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared by every profile combo box in the table, both the top-level ones and those
            // inside the templates.
            RadComboBox comboBox = (sender as RadComboBox);

            // Open email profile dialog if the selected item is of type Email 
            if (comboBox.SelectedItem is EmailProfileData && (comboBox.SelectedItem as EmailProfileData).Id == Guid.Empty)
            {
                // An Id of Guid.Empty marks the "new profile" entry. Restore the previous
                // selection, or none if there was none, so that entry never stays selected. The
                // event raised again by this assignment finds no empty Id, so it opens nothing.
                if (e.RemovedItems.Count == 0)
                {
                    comboBox.SelectedItem = null;
                }
                else
                {
                    comboBox.SelectedItem = e.RemovedItems[0];
                }
                // The dialog is modal, so it closes before this handler returns.
                new EmailProfileDialog
                {
                    Owner = App.MainWindow
                }.ShowDialog();
            }
            // Open Action profile dialog if the selected item is of type Action 
            else if (comboBox.SelectedItem is ActionProfileData && (comboBox.SelectedItem as ActionProfileData).Id == Guid.Empty)
            {
                if (e.RemovedItems.Count == 0)
                {
                    comboBox.SelectedItem = null;
                }
                else
                {
                    comboBox.SelectedItem = e.RemovedItems[0];
                }
                new AlertActionProfileDialog
                {
                    Owner = App.MainWindow
                }.ShowDialog();
            }
        }
    }
}
