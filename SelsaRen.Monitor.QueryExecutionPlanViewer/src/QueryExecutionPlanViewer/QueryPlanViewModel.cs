/*
 * Holds one plan and notifies WPF bindings whenever it is replaced.
 */
namespace QueryExecutionPlanViewer
{
    using System.ComponentModel;

    /// <summary>
    /// Data context of QueryPlanUserControl: the plan it shows.
    /// </summary>
    public class QueryPlanViewModel : INotifyPropertyChanged
    {
        private ShowPlanXML m_showPlan;

        public event PropertyChangedEventHandler PropertyChanged;

        public ShowPlanXML ShowPlan
        {
            get
            {
                return m_showPlan;
            }
            set
            {
                // Setting the same plan again still raises PropertyChanged, since no equality
                // check is made.
                m_showPlan = value;
                // A local copy keeps a handler removed by another thread between the check and the
                // call from causing a null call.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("ShowPlan"));
                }
            }
        }
    }
}
