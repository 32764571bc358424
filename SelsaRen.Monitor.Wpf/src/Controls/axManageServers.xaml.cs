/*
 * A user control that lists a fixed set of server rows in a grid and lets the user filter them
 * with three combo boxes. The constructor builds the row list and then binds it to the grid. The
 * filter button copies each chosen combo value into the first field filter of grid column 1, 2 or
 * 3. The clear button resets the combos and those three column filters.
 */
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axManageServers.xaml
    /// </summary>
    public partial class axManageServers : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Plain row object with no change notification, so edits made after binding do not refresh
        /// the grid.
        /// </summary>
        public class ServersDemo
        {
            public bool Selected { get; set; }
            public string ServerName { get; set; }
            public string MachineName { get; set; }
            public bool Enabled { get; set; }

            public ServersDemo(bool c_selected, string c_serverName, string c_MachineName, bool c_Enabled)
            {
                this.Selected  = c_selected;
                this.ServerName  = c_serverName;
                this.MachineName  = c_MachineName;
                this.Enabled = c_Enabled;
            }
        }

       /// <summary>
       /// This one list is filled by PopulateList and also serves as the grid's ItemsSource.
       /// </summary>
       private List<ServersDemo> myServersList = new List<ServersDemo>();

       public axManageServers()
        {
            this.InitializeComponent();
            // Filling the list before assigning ItemsSource matters because List<T> raises no
            // collection-change events, so rows added later would not appear.
            this.PopulateList();
            this.serversGridView.ItemsSource = myServersList;
        }

        /// <summary>
        /// Each call appends another five rows, so a second call duplicates them.
        /// </summary>
        public void PopulateList()
        {
            ServersDemo server1 = new ServersDemo(false, "SQL2005", "DEVBOX", true);
            ServersDemo server2 = new ServersDemo(false, "SQL2008", "DEVBOX", true);
            ServersDemo server3 = new ServersDemo(false, "SQL2008R2", "DEVBOX", false);
            ServersDemo server4 = new ServersDemo(false, "SQL2012", "DEVBOX", true);
            ServersDemo server5 = new ServersDemo(false, "SQL2014", "DEVBOX", false);
            myServersList.Add(server1);
            myServersList.Add(server2);
            myServersList.Add(server3);
            myServersList.Add(server4);
           myServersList.Add(server5);
        }

       private void btnFilter_Click(object sender, System.Windows.RoutedEventArgs e)
       {
           // A null SelectedValue leaves that column's current filter unchanged, but the displayed
           // Text is used as the filter value.
           if (this.cmbServer.SelectedValue != null)
           {
               string serValue = this.cmbServer.Text;
               GridViewColumn column = this.serversGridView.Columns[1];

               IColumnFilterDescriptor filters = column.ColumnFilterDescriptor;

                   // Suspending notifications makes the grid refilter once after all three
                   // settings change, not after each one.
                   filters.SuspendNotifications();
                   filters.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                   filters.FieldFilter.Filter1.Value = serValue;
                   filters.FieldFilter.Filter1.IsCaseSensitive = false;
                   filters.ResumeNotifications();
           }
           if (this.cmbMachine.SelectedValue != null)
           {
               string macValue = this.cmbMachine.Text;
               GridViewColumn column = this.serversGridView.Columns[2];

               IColumnFilterDescriptor filters = column.ColumnFilterDescriptor;

               filters.SuspendNotifications();
               filters.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
               filters.FieldFilter.Filter1.Value = macValue;
               filters.FieldFilter.Filter1.IsCaseSensitive = false;
               filters.ResumeNotifications();
           }
           if (this.cmbEnabled.SelectedValue != null)
           {
               string enableValue = this.cmbEnabled.Text;
               // Only the exact, case-sensitive text "Yes" maps to true, so "yes" or any other
               // text filters for false.
               bool boolValue = "Yes" == enableValue ? true : false;
               GridViewColumn column = this.serversGridView.Columns[3];

               IColumnFilterDescriptor filters = column.ColumnFilterDescriptor;

               filters.SuspendNotifications();
               filters.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
               // IsCaseSensitive is not set because the value is a bool.
               filters.FieldFilter.Filter1.Value = boolValue;
               filters.ResumeNotifications();
           }

       }

       private void btnClearFilter_Click(object sender, System.Windows.RoutedEventArgs e)
       {
           // Filters are cleared only on columns 1 to 3; any other column keeps its filter.
           this.cmbEnabled.SelectedValue = null;
           this.cmbMachine.SelectedValue = null;
           this.cmbServer.SelectedValue = null;
           this.serversGridView.Columns[1].ClearFilters();
           this.serversGridView.Columns[2].ClearFilters();
           this.serversGridView.Columns[3].ClearFilters();
       }
     }
}
