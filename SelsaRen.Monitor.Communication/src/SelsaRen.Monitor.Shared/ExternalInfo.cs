namespace SelsaRen.Monitor.Shared
{
    public static class ExternalInfo
    {
        /// <summary>
        /// Address of a net.tcp service, e.g. "net.tcp://HOST:65446/SelsaRenMonitorCommunication".
        /// </summary>
        public static string GetFullId(string serverName, int port, string serviceName)
        {
            return string.Format("net.tcp://{0}:{1}/{2}", serverName, port, serviceName);
        }
    }
}
