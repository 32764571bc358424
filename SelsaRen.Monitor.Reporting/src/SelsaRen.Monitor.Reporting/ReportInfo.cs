using SelsaRen.Monitor.Crd.Api;

namespace SelsaRen.Monitor.Reporting
{
    /// <summary>
    /// What a report is run for.
    /// </summary>
    public class ReportInfo
    {
        /// <summary>
        /// The targets a report can have, each stored in MonitorReport.FilterOptions as the
        /// MonitorReport.Filter_* flags that set up its selection lists.
        /// </summary>
        public enum FilteringOptions
        {
            NothingRegistered = 0,

            /// <summary>
            /// Several machines, and the instances of the selected machines.
            /// </summary>
            InstancesReport = MonitorReport.Filter_Machine_InstancesOfMachines,

            /// <summary>
            /// One machine, and the instances of that machine.
            /// </summary>
            MachineInstancesReport = MonitorReport.Filter_InstancesOfMachine,

            /// <summary>
            /// Any of all the instances.
            /// </summary>
            AllInstancesReport = MonitorReport.Filter_Instance | MonitorReport.Filter_EnableMultipleSelection_Instance,

            /// <summary>
            /// One instance, and any of its databases.
            /// </summary>
            DatabasesReport = MonitorReport.Filter_Instance | MonitorReport.Filter_Database |
                MonitorReport.Filter_EnableMultipleSelection_Database | MonitorReport.Filter_RestrictDatabasesToInstance,

            /// <summary>
            /// Any of all the machines.
            /// </summary>
            MachinesReport = MonitorReport.Filter_Machine | MonitorReport.Filter_EnableMultipleSelection
        }
    }
}
