using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.Dashboard.Data
{
    /// <summary>
    /// Represents object class that will hold data presented in the Machine table on the Machines tab
    /// </summary>
    public class MachinesTableData : NotifyPropertyChanged
    {
        /// <summary>
        /// Index that will carry id of the Machine
        /// </summary>
        public System.Guid MachineId { get; set; }
        /// <summary>
        /// Index that will carry name of the Machine that is displayed and modified in the UI
        /// </summary>
        public string MachineName { get; set; }
        /// <summary>
        /// Index that will carry number of SQL Server instances that resides 
        /// on appropriate machine that is displayed and modified in the UI
        /// </summary>
        public int NumberOfServers
        {
            get { return m_numberOfServers; }

            set
            {
                // The setter always raises the change notification, even when the new value equals
                // the old one, so bound cells refresh on every assignment.
                m_numberOfServers = value;
                // The lambda names the property for the notification; if the property is renamed,
                // the expression follows it, where a string literal would not.
                Notify<int>(() => NumberOfServers);
            }
        }
        /// <summary>
        /// Index that will carry N/A if wmi process has crashed on the monitored machine or
        /// if no server had been registered for that machine or will carry the value of CPU Time for the machine
        /// </summary>
        public string CPUTime
        {
            // Starts as the literal text N\A (a backslash, not a slash) until the first value is
            // assigned, so the cell shows that text before any data arrives.
            get { return m_cpuTime; }

            set
            {
                // Any string is accepted as is, including null or an empty string; no check is
                // made on whether it holds a number.
                m_cpuTime = value;
                // Raised after the field is written, so a listener reading CPUTime in its handler
                // sees the new value.
                Notify<string>(() => CPUTime);
            }
        }
        /// <summary>
        /// Index that will carry N/A if wmi process has crashed on the monitored machine or
        /// if no server had been registered for that machine or will carry the value of CPU Queue Length for the machine
        /// </summary>
        public string CPUQueueLength
        {
            get { return m_cpuQueueLength; }

            set
            {
                m_cpuQueueLength = value;
                Notify<string>(() => CPUQueueLength);
            }
        }
        /// <summary>
        /// Index that will carry N/A if wmi process has crashed on the monitored machine or
        /// if no server had been registered for that machine or will carry the value of Available Memory for the machine
        /// </summary>
        public string AvailableMemory
        {
            get { return m_availableMemory; }

            set
            {
                m_availableMemory = value;
                Notify<string>(() => AvailableMemory);
            }
        }
        /// <summary>
        /// Index that will carry N/A if wmi process has crashed on the monitored machine or
        /// if no server had been registered for that machine or will carry the value of Physical Disk queue length for the machine
        /// </summary>
        public string CurrentDiskQueueLength
        {
            // Like the other counter strings on this row, this starts as N\A rather than null.
            get { return m_currentDiskQueueLength; }

            set
            {
                m_currentDiskQueueLength = value;
                Notify<string>(() => CurrentDiskQueueLength);
            }
        }

        /// <summary>
        /// Index of the number of servers
        /// </summary>
        private int m_numberOfServers;
        /// <summary>
        /// Index of the CPU Time
        /// </summary>
        private string m_cpuTime = "N\\A";
        /// <summary>
        /// Index of the CPU Queue Length
        /// </summary>
        private string m_cpuQueueLength = "N\\A";
        /// <summary>
        /// Index of the Available Memory
        /// </summary>
        private string m_availableMemory = "N\\A";
        /// <summary>
        /// Index of the Current Disk Queue Length
        /// </summary>
        private string m_currentDiskQueueLength = "N\\A";
    }
}
