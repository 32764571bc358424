/*
 * Fills a Telerik grid with a fixed set of 33 demo metric rows and lets the user narrow them with
 * four combo boxes. The constructor builds the list and then binds it as the grid's ItemsSource.
 * The Filter button turns each combo box that has a selection into a case-insensitive or boolean
 * equality filter on a grid column found by fixed index. The Clear button undoes that. Choosing a
 * performance type rebuilds the metric group combo box so it offers only the groups of that type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;


namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for axMetrics.xaml
    /// </summary>
    /// 
    public partial class axMetrics : UserControl
    {
        /// <summary>
        /// Backing store for the grid rows. It is a plain List, which raises no collection change
        /// notifications, so rows added after binding would not appear in the grid on their own.
        /// </summary>
        private List<MetricsDemo> myMetricsList = new List<MetricsDemo>();

        public axMetrics()
        {
            InitializeComponent();

            // The list is filled before it is bound, so the grid sees all 33 rows when it first
            // reads ItemsSource.
            PopulateList();
            metricsGridView.ItemsSource = myMetricsList;
        }

        /// <summary>
        /// One grid row. The grid reads these properties by column binding. The class raises no
        /// property change notifications, so code that changes a property after binding will not
        /// refresh the visible cell.
        /// </summary>
        public class MetricsDemo
        {
            public bool Enabled { get; set; }
            public string Name { get; set; }
            public string PerformanceType { get; set; }
            public string MetricGroup { get; set; }
            public string Unit { get; set; }
            public bool TriggersAlert { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Copies each argument into the property of the same position. Nothing is validated,
            /// so null strings pass straight into the grid.
            /// </summary>
            public MetricsDemo(bool c_Enabled, string c_Name, string c_PerformanceType, string c_MetricGroup, string c_Unit, bool c_TriggersAlert, string c_Description)
            {
                Enabled = c_Enabled;
                Name = c_Name;
                PerformanceType = c_PerformanceType;
                MetricGroup = c_MetricGroup;
                Unit = c_Unit;
                TriggersAlert = c_TriggersAlert;
                Description = c_Description;
            }
        }
        /// <summary>
        /// Appends 33 rows in three blocks: 12 System, 17 SQL server and 4 Database. It does not
        /// clear the list first, so calling it again adds a second copy of every row.
        /// </summary>
        public void PopulateList()
        {
            //System
            MetricsDemo m1 = new MetricsDemo(true, "Processor time", "System", "CPU and Networking", "%", false, "Description goes here");
            MetricsDemo m2 = new MetricsDemo(false, "Processor queue length", "System", "CPU and Networking", "-", true, "Description goes here");
            MetricsDemo m3 = new MetricsDemo(false, "Network bytes total per second", "System", "CPU and Networking", "bytes/s", false, "Description goes here");

            MetricsDemo m4 = new MetricsDemo(false, "Average disk bytes per read", "System", "Disk", "bytes/read", true, "Description goes here");
            MetricsDemo m5 = new MetricsDemo(false, "Average disk bytes per write", "System", "Disk", "bytes/write", true, "Description goes here");
            MetricsDemo m6 = new MetricsDemo(false, "Average disk queue length", "System", "Disk", "-", true, "Description goes here");
            MetricsDemo m7 = new MetricsDemo(false, "Current disk queue length", "System", "Disk", "-", false, "Description goes here");
            MetricsDemo m8 = new MetricsDemo(true, "Average disk seconds per read", "System", "Disk", "s", true, "Description goes here");
            MetricsDemo m9 = new MetricsDemo(true, "Average disk seconds per write", "System", "Disk", "s", false, "Description goes here");
            MetricsDemo m10 = new MetricsDemo(true, "Disk read bytes per second", "System", "Disk", "reads/s", false, "Description goes here");
            MetricsDemo m11 = new MetricsDemo(true, "Disk write bytes per second", "System", "Disk", "writes/s", true, "Description goes here");

            MetricsDemo m12 = new MetricsDemo(true, "Available megabytes of memory", "System", "Memory", "MB", false, "Description goes here");

            // Rows are added in creation order, and the grid shows them in that order until the
            // user sorts.
            myMetricsList.Add(m1);
            myMetricsList.Add(m2);
            myMetricsList.Add(m3);
            myMetricsList.Add(m4);
            myMetricsList.Add(m5);
            myMetricsList.Add(m6);
            myMetricsList.Add(m7);
            myMetricsList.Add(m8);
            myMetricsList.Add(m9);
            myMetricsList.Add(m10);
            myMetricsList.Add(m11);
            myMetricsList.Add(m12);
            
            //SQL Server
            MetricsDemo m13 = new MetricsDemo(true, "Batch requests per second", "SQL server", "SQL server statistics", "batch requests/s", true, "Description goes here");
            MetricsDemo m14 = new MetricsDemo(false, "Longest running transaction", "SQL server", "SQL server statistics", "s", false, "Description goes here");
            MetricsDemo m15 = new MetricsDemo(true, "Full scans per second", "SQL server", "SQL server statistics", "scans/s", false, "Description goes here");
            MetricsDemo m16 = new MetricsDemo(false, "Free list stalls per second", "SQL server", "SQL server statistics", "stalls/s", true, "Description goes here");
            MetricsDemo m17 = new MetricsDemo(true, "Lazy writes per second", "SQL server", "SQL server statistics", "lazy writes/s", false, "Description goes here");
            MetricsDemo m18 = new MetricsDemo(true, "Lock requests per second", "SQL server", "SQL server statistics", "lock requests/s", false, "Description goes here");
            MetricsDemo m19 = new MetricsDemo(false, "Deadlocks per second", "SQL server", "SQL server statistics", "deadlocks/s", true, "Description goes here");
            MetricsDemo m20 = new MetricsDemo(true, "User connections", "SQL server", "SQL server statistics", "-", true, "Description goes here");

            MetricsDemo m21 = new MetricsDemo(true, "Configured memory", "SQL server", "SQL server memory", "KB", false, "Description goes here");
            MetricsDemo m22 = new MetricsDemo(false, "Target server memory", "SQL server", "SQL server memory", "KB", false, "Description goes here");
            MetricsDemo m23 = new MetricsDemo(true, "Total server memory", "SQL server", "SQL server memory", "KB", false, "Description goes here");
            MetricsDemo m24 = new MetricsDemo(false, "Memory grants pending", "SQL server", "SQL server memory", "-", false, "Description goes here");

            MetricsDemo m25 = new MetricsDemo(true, "Buffer cache hit ratio", "SQL server", "Buffer and pages", "s", false, "Description goes here");
            MetricsDemo m26 = new MetricsDemo(true, "Page life expectancy", "SQL server", "Buffer and pages", "s", true, "Description goes here");
            MetricsDemo m27 = new MetricsDemo(false, "Page reads per second", "SQL server", "Buffer and pages", "reads/s", false, "Description goes here");
            MetricsDemo m28 = new MetricsDemo(true, "Page writes per second", "SQL server", "Buffer and pages", "writes/s", false, "Description goes here");
            MetricsDemo m29 = new MetricsDemo(false, "Page splits per second", "SQL server", "Buffer and pages", "splits/s", true, "Description goes here");

            // SQL server rows m13 to m29 follow the 12 System rows, in the same order they were
            // created.
            myMetricsList.Add(m13);
            myMetricsList.Add(m14);
            myMetricsList.Add(m15);
            myMetricsList.Add(m16);
            myMetricsList.Add(m17);
            myMetricsList.Add(m18);
            myMetricsList.Add(m19);
            myMetricsList.Add(m20);
            myMetricsList.Add(m21);
            myMetricsList.Add(m22);
            myMetricsList.Add(m23);
            myMetricsList.Add(m24);
            myMetricsList.Add(m25);
            myMetricsList.Add(m26);
            myMetricsList.Add(m27);
            myMetricsList.Add(m28);
            myMetricsList.Add(m29);

            //Database
            MetricsDemo m30 = new MetricsDemo(true, "Data file size", "Database", "General", "KB", true, "Description goes here");
            MetricsDemo m31 = new MetricsDemo(true, "Log file size", "Database", "General", "KB", true, "Description goes here");
            MetricsDemo m32 = new MetricsDemo(true, "Log grows", "Database", "General", "-", false, "Description goes here");
            MetricsDemo m33 = new MetricsDemo(true, "Total size", "Database", "General", "MB", false, "Description goes here");

            // Database rows come last, which brings the list to its 33-row total.
            myMetricsList.Add(m30);
            myMetricsList.Add(m31);
            myMetricsList.Add(m32);
            myMetricsList.Add(m33);
        }


        //Filter
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Builds up to four column filters, one for each combo box that has a selection. The
            // grid combines active column filters, so a row must match every applied filter to
            // stay visible.
            string Performance;
            string MetricRoup;
            string Enabled;
            string Triggers;
        
            #region cmbPerformanceType - Performance type
            // A combo box with no selection is skipped rather than cleared, so a filter applied by
            // an earlier click stays in force until btnClearFilter_Click runs.
            if (cmbPerformanceType.SelectedValue != null)
            {
                // The displayed text is used, not SelectedValue, so the filter value is exactly
                // the string the user sees in the combo box.
                Performance = cmbPerformanceType.Text;

                // The index must match the column order in the XAML. This code expects
                // PerformanceType at 3, MetricGroup at 4, Enabled at 0 and TriggersAlert at 5, and
                // reordering the columns there would filter the wrong fields.
                GridViewColumn column = metricsGridView.Columns[3];
                IColumnFilterDescriptor descriptor;
                descriptor = column.ColumnFilterDescriptor;
                // Suspending notifications groups the three property changes, so the grid
                // refilters once at ResumeNotifications instead of after each assignment.
                descriptor.SuspendNotifications();
                descriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                descriptor.FieldFilter.Filter1.Value = Performance;
                // Case-insensitive matching lets the combo box entry "CPU and networking" match
                // rows stored as "CPU and Networking".
                descriptor.FieldFilter.Filter1.IsCaseSensitive = false;
                descriptor.ResumeNotifications();
            }
            #endregion
            #region CmbMetricRoup - Metric group
            if (cmbMetricGroup.SelectedValue != null)
            {
                // Same approach as the performance type filter, applied to the MetricGroup column.
                MetricRoup = cmbMetricGroup.Text;

                GridViewColumn column = metricsGridView.Columns[4];
                IColumnFilterDescriptor descriptor;
                descriptor = column.ColumnFilterDescriptor;
                descriptor.SuspendNotifications();
                descriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                descriptor.FieldFilter.Filter1.Value = MetricRoup;
                descriptor.FieldFilter.Filter1.IsCaseSensitive = false;
                descriptor.ResumeNotifications();
            }
            #endregion
            #region cmbEnabled - Enabled
            if (cmbEnabled.SelectedValue != null)
            {
                Enabled = cmbEnabled.Text;
                // Only the exact, case-sensitive text "Yes" gives true. Any other text, such as
                // "No" or "yes", gives false.
                bool value = "Yes" == Enabled ? true : false;

                GridViewColumn column = metricsGridView.Columns[0];
                IColumnFilterDescriptor descriptor;
                descriptor = column.ColumnFilterDescriptor;
                descriptor.SuspendNotifications();
                descriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                // The value is a bool, so no case-sensitivity setting applies here. The Enabled
                // column is compared directly against true or false.
                descriptor.FieldFilter.Filter1.Value = value;
                descriptor.ResumeNotifications();
            }
            #endregion
            #region cmbTriggersAlert - Triggers alert
            if (cmbTriggersAlert.SelectedValue != null)
            {
                Triggers = cmbTriggersAlert.Text;
                // Same Yes-to-true mapping as the Enabled filter, applied to the TriggersAlert
                // column at index 5.
                bool value = "Yes" == Triggers ? true : false;

                GridViewColumn column = metricsGridView.Columns[5];
                IColumnFilterDescriptor descriptor;
                descriptor = column.ColumnFilterDescriptor;
                descriptor.SuspendNotifications();
                descriptor.FieldFilter.Filter1.Operator = FilterOperator.IsEqualTo;
                descriptor.FieldFilter.Filter1.Value = value;
                descriptor.ResumeNotifications();
            }
            #endregion
        }
        //ClearFilter
        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Resetting the selections means the next Filter click skips these combo boxes.
            // Setting cmbPerformanceType to null when it had a selection raises
            // cmbPerformanceType_SelectionChanged, which rebuilds the metric group items.
            cmbPerformanceType.SelectedValue = null;
            cmbMetricGroup.SelectedValue = null;
            cmbEnabled.SelectedValue = null;
            cmbTriggersAlert.SelectedValue = null;

            // Removes the filter values from the same four column indexes btnFilter_Click writes
            // to, so all 33 rows show again. Any filters on other columns are left alone.
            metricsGridView.Columns[3].ClearFilters();
            metricsGridView.Columns[4].ClearFilters();
            metricsGridView.Columns[0].ClearFilters();
            metricsGridView.Columns[5].ClearFilters();
        }
        //filter for cmbPerformanceType and cmbMetricRoup
        private void cmbPerformanceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each matching branch clears the group items before adding, so the list holds only
            // the groups for the chosen type. Text matching none of the four cases leaves the
            // items as they were.
            if (cmbPerformanceType.Text == "System")
            {
                // Clearing the items also drops any selected metric group, so a group chosen under
                // another type cannot carry over.
                cmbMetricGroup.Items.Clear();
                cmbMetricGroup.Items.Add("CPU and networking");
                cmbMetricGroup.Items.Add("Disk");
                cmbMetricGroup.Items.Add("Memory");
                cmbMetricGroup.Items.Add("Paging");
            }

            // The SQL server groups match the MetricGroup strings of rows m13 to m29 exactly.
            if (cmbPerformanceType.Text == "SQL server")
            {
                cmbMetricGroup.Items.Clear();
                cmbMetricGroup.Items.Add("SQL server statistics");
                cmbMetricGroup.Items.Add("SQL server memory");
                cmbMetricGroup.Items.Add("Buffer and pages");
            }

            // Database has a single group, General, which covers rows m30 to m33.
            if (cmbPerformanceType.Text == "Database")
            {
                cmbMetricGroup.Items.Clear();
                cmbMetricGroup.Items.Add("General");
            }

            // With no performance type in the text box, all eight groups from the three branches
            // above are offered together.
            if (cmbPerformanceType.Text == string.Empty)
            {
                cmbMetricGroup.Items.Clear();
                cmbMetricGroup.Items.Add("CPU and networking");
                cmbMetricGroup.Items.Add("Disk");
                cmbMetricGroup.Items.Add("Memory");
                cmbMetricGroup.Items.Add("Paging");
                cmbMetricGroup.Items.Add("SQL server statistics");
                cmbMetricGroup.Items.Add("SQL server memory");
                cmbMetricGroup.Items.Add("Buffer and pages");
                cmbMetricGroup.Items.Add("General");
            }
        }
    }
}
