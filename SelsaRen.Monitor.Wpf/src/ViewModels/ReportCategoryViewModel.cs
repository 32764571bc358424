/*
 * Holds one report category with its reports for display. Its command passes the category's id to
 * the parent ReportViewModel, which starts editing a new report in that category.
 */
namespace SelsaRen.Monitor.Wpf.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using SelsaRen.Monitor.Crd.Api;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    public class ReportCategoryViewModel : ViewModelBase
    {
        #region Fields

        private readonly ReportViewModel m_parent;

        #endregion

        #region Construction
        public ReportCategoryViewModel(ReportViewModel parent, MonitorReportCategory category, IEnumerable<MonitorReport> reports)
        {
            m_parent = parent;
            Category = category;
            // The sequence is copied when the object is built, so later changes to the source are
            // not shown; a null sequence throws ArgumentNullException.
            Reports = new ObservableCollection<MonitorReport>(reports);
        }
        #endregion

        #region Properties

        public MonitorReportCategory Category { get; private set; }
        public ObservableCollection<MonitorReport> Reports { get; private set; }
        
        #endregion Properties

        #region Commands

        private RelayCommand m_newReportCommand;

        public RelayCommand NewReportCommand
        {
            get
            {
                // Created on first access and then cached, so every binding gets the same command
                // instance.
                return m_newReportCommand ?? (m_newReportCommand = new RelayCommand(() =>
                {
                    m_parent.StartEditNewReport(Category.Id);
                }));
            }
        }

        #endregion
    }
}
