using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    public static class HubProxyExtensions
    {
        /// <summary>
        /// Invokes a hub method whose single argument may be large (e.g. UpdateConfiguration with
        /// the whole configuration list): the data goes as one byte[], serialized and compressed
        /// with SerializeCompress, for the service to read back with DeserializeCompress.
        /// </summary>
        public static Task InvokeLarge(this IHubProxy proxy, string method, object data)
        {
            return proxy.Invoke(method, data.SerializeCompress());
        }
    }
}
