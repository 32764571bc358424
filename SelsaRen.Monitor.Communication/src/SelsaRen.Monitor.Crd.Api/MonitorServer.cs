using System;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Monitored SQL Server instance. ParentId is the Id of its machine, GroupId the Id of its
    /// server group.
    /// </summary>
    public class MonitorServer
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public Guid GroupId { get; set; }

        public string MachineName { get; set; }

        /// <summary>
        /// Instance name; empty or "." for the default instance.
        /// </summary>
        public string ServerName { get; set; }

        public bool Enabled { get; set; }

        public bool NTAuthenticationType { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Id of the machine; the same as ParentId.
        /// </summary>
        public Guid MachineId
        {
            get { return ParentId; }
        }

        /// <summary>
        /// Machine name, followed by "\" and the instance name unless it is the default instance,
        /// e.g. "HOST" or "HOST\SQL1".
        /// </summary>
        public string ServerFullName
        {
            get
            {
                if (string.IsNullOrEmpty(ServerName) || ServerName.Equals("."))
                {
                    return MachineName;
                }
                return string.Format("{0}\\{1}", MachineName, ServerName);
            }
        }
    }
}
