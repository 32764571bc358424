using System;
using System.Reflection;
using System.ServiceModel;

namespace SelsaRen.Monitor.Communication
{
    /// <summary>
    /// Base communication class
    /// </summary>
    /// <typeparam name="T">T is a Service client or Server class</typeparam>
    [Serializable, Obfuscation(Exclude = true, ApplyToMembers = true)]
    public abstract class BaseCommunication<T> where T : class, new()
    {
        #region Fields

        const int DEFAULT_COMMUNICATION_TIMEOUT = 30;

        /// <summary>
        /// Defines maximum buffer size for message is 1000MB
        /// </summary>
        public const int MAX_BUFFER_SIZE = 1048576000;
        private static T s_instance = default(T);

        /// <summary>
        /// local port used for communication
        /// </summary>
        protected int m_port = 65446;

        /// <summary>
        /// sync object
        /// </summary>
        protected object m_sync = new object();

        /// <summary>
        /// client host name
        /// </summary>
        protected string m_serverName;

        #endregion

        #region Properties

        /// <summary>
        /// Instance of the communication object
        /// </summary>
        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new T();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Connected state send property
        /// </summary>
        public virtual bool Connected { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Start conversation
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stop conversation
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Generate the tcp binding properities
        /// </summary>
        public static NetTcpBinding GetTcpBinding()
        {
            // Name end point configuration Tcp Binding
            var result = new NetTcpBinding();
            result.Security.Mode = SecurityMode.None;

            // max size of the message
            result.MaxReceivedMessageSize = MAX_BUFFER_SIZE;

            // create reader quates
            result.ReceiveTimeout = TimeSpan.MaxValue;
            result.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            result.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            result.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            result.ReaderQuotas.MaxDepth = int.MaxValue;
            result.ReaderQuotas.MaxArrayLength = int.MaxValue;

            // set timeouts to prevent endless waiting
            var defaultTimeout = new TimeSpan(0, 0, DEFAULT_COMMUNICATION_TIMEOUT);
            result.SendTimeout = defaultTimeout;
            result.ReceiveTimeout = defaultTimeout;
            result.OpenTimeout = defaultTimeout;

            return result;
        }

        #endregion
    }
}
