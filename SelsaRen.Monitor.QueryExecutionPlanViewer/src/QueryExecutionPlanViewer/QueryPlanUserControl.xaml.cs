namespace QueryExecutionPlanViewer
{
    using System.Windows.Controls;

    /// <summary>
    /// Shows the operators of the plan in its data context's ShowPlan.
    /// </summary>
    public partial class QueryPlanUserControl : UserControl
    {
        public QueryPlanUserControl()
        {
            InitializeComponent();
        }
    }
}
