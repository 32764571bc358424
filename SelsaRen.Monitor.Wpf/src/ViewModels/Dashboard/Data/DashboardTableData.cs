using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.Dashboard.Data
{
    /// <summary>
    /// Represents object class that will hold data presented in the SQL server table on the SQL Servers tab
    /// </summary>
    public class DashboardTableData : NotifyPropertyChanged
    {
        /// <summary>
        /// Index that will carry id of the SQL server
        /// </summary>
        public System.Guid ServerId { get; set; }
        /// <summary>
        /// Index that will carry name of the SQL server that is displayed and modified in the UI
        /// </summary>
        public string ServerName
        {
            // Server name, version and status start as null, so bound text shows empty until they
            // are first set.
            get { return m_serverName; }
            set
            {
                // The field is written before the notification is raised; swapping these two lines
                // would let listeners read the old value.
                m_serverName = value;
                // Raised on every assignment with no equality check, so repeated writes of the
                // same name still notify.
                Notify<string>(() => ServerName);
            }
        }
        /// <summary>
        /// Index that will carry version (and edition) of the SQL server that is displayed and modified in the UI
        /// </summary>
        public string ServerVersion
        {
            get { return m_serverVersion; }
            set
            {
                m_serverVersion = value;
                Notify<string>(() => ServerVersion);
            }
        }
        /// <summary>
        /// Index that will carry number of databases that reside on appropriate SQL Server 
        /// that is displayed and modified in the UI
        /// </summary>
        public int NumberOfDatabases
        {
            // Starts at zero, which the row cannot tell apart from a server that really has no
            // databases.
            get { return m_numberOfDatabases; }

            set
            {
                m_numberOfDatabases = value;
                Notify<int>(() => NumberOfDatabases);
            }
        }
        /// <summary>
        /// Index that will carry status of the SQL server
        /// </summary>
        public string ServerStatus
        {
            get { return m_serverStatus; }

            set
            {
                m_serverStatus = value;
                Notify<string>(() => ServerStatus);
            }
        }
        /// <summary>
        /// Indexe that will carry CPU Queue Length data that is displayed and modified in the UI
        /// </summary>
        public string CPUQueueLength
        {
            // Every counter on this row starts as the relative image path ..\Images\Timer.png
            // rather than a number, so any binding or converter that shows it must handle both
            // forms.
            get { return m_cpuQueueLength; }

            set
            {
                // Later values replace the image path with counter text; nothing here brings the
                // path back once it is replaced.
                m_cpuQueueLength = value;
                Notify<string>(() => CPUQueueLength);
            }
        }
        /// <summary>
        /// Index that will carry Available Memory data that is displayed and modified in the UI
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
        /// Index that will carry Physical Disk Read Time data that is displayed and modified in the UI
        /// </summary>
        public string DiskReadTIme
        {
            // The property name is spelled DiskReadTIme; bindings must use that exact spelling,
            // and it must also match the lambda in the notification.
            get { return m_diskReadTime; }

            set
            {
                m_diskReadTime = value;
                // The lambda gives the notification the same name the property has, including the
                // capital I.
                Notify<string>(() => DiskReadTIme);
            }
        }
        /// <summary>
        /// Index that will carry Physical Disk Write Time data that is displayed and modified in the UI
        /// </summary>
        public string DiskWriteTIme
        {
            // Also spelled DiskWriteTIme; a binding written as DiskWriteTime would not find this
            // property.
            get { return m_diskWriteTime; }

            set
            {
                m_diskWriteTime = value;
                Notify<string>(() => DiskWriteTIme);
            }
        }
        /// <summary>
        /// Index that will carry Exclusive lock requests/sec data that is displayed and modified in the UI
        /// </summary>
        public string LockRequests
        {
            get { return m_lockReqs; }

            set
            {
                // The backing field is named m_lockReqs while the property is LockRequests; only
                // the property name reaches the notification.
                m_lockReqs = value;
                Notify<string>(() => LockRequests);
            }
        }
        /// <summary>
        /// Index that will carry Deadlocks/sec data that is displayed and modified in the UI
        /// </summary>
        public string Deadlocks
        {
            get { return m_deadlocks; }

            set
            {
                m_deadlocks = value;
                Notify<string>(() => Deadlocks);
            }
        }

        /// <summary>
        /// Index of the number of databases
        /// </summary>
        private int m_numberOfDatabases;
        /// <summary>
        /// Index of the server name
        /// </summary>
        private string m_serverName;
        /// <summary>
        /// Index of the server status
        /// </summary>
        private string m_serverStatus;
        /// <summary>
        /// Index of the server version
        /// </summary>
        private string m_serverVersion;
        /// <summary>
        /// Index of the CPU Queue Length
        /// </summary>
        private string m_cpuQueueLength = @"..\Images\Timer.png";
        /// <summary>
        /// Index of the Available Memory 
        /// </summary>
        private string m_availableMemory = @"..\Images\Timer.png";
        /// <summary>
        /// Index of the Disk Read Time
        /// </summary>
        private string m_diskReadTime = @"..\Images\Timer.png";
        /// <summary>
        /// Index of the Disk Write Time
        /// </summary>
        private string m_diskWriteTime = @"..\Images\Timer.png";
        /// <summary>
        /// Index of the Lock Requests
        /// </summary>
        private string m_lockReqs = @"..\Images\Timer.png";
        /// <summary>
        /// Index of the Deadlocks
        /// </summary>
        private string m_deadlocks = @"..\Images\Timer.png";
    }
}
