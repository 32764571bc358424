// Part of the stand-in for the monitoring service: a minimal SignalR 2 server (no SignalR server
// package is served). The transport the .NET client takes when websockets are off:
// serverSentEvents (one open stream).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SelsaRen.Monitor.ServiceStandIn.SignalR
{
    public sealed partial class HubServer
    {
        /// <summary>
        /// Only this transport is served; SignalR 2 also serves websockets, longPolling and
        /// foreverFrame.
        /// </summary>
        private async Task ServeEventStream(HttpListenerContext context, ClientConnection connection, bool connect)
        {
            HttpListenerResponse response = context.Response;
            response.ContentType = "text/event-stream";
            response.Headers["Cache-Control"] = "no-cache";
            response.SendChunked = true;
            Stream stream = response.OutputStream;
            long cursor = ParseCursor(context.Request, connection);
            string groupsToken = null;
            int generation = connection.BeginRequest();
            try
            {
                await WriteEvent(stream, "initialized").ConfigureAwait(false);
                if (connect)
                {
                    await WriteEvent(stream, "{\"C\":\"" + cursor + "\",\"S\":1,\"M\":[]}").ConfigureAwait(false);
                }
                while (connection.IsCurrent(generation))
                {
                    long newCursor;
                    Task wait;
                    var messages = connection.TakeAfter(cursor, out newCursor, out wait);
                    string groups = connection.GroupsToken;
                    if (messages.Count > 0 || groups != groupsToken)
                    {
                        await WriteEvent(stream, Batch(newCursor, messages, groups)).ConfigureAwait(false);
                        cursor = newCursor;
                        groupsToken = groups;
                        continue;
                    }
                    if (await Task.WhenAny(wait, Task.Delay(KeepAliveInterval)).ConfigureAwait(false) != wait)
                    {
                        await WriteEvent(stream, "{}").ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
                // the stream failed: the client is gone
                DropConnection(connection);
            }
            finally
            {
                connection.EndRequest();
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // already closed
                }
            }
        }

        private static async Task WriteEvent(Stream stream, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }
    }
}
