// Part of the stand-in for the monitoring service: a minimal SignalR 2 server (no SignalR server
// package is served). A client's hub call (/signalr/send, form field data = {"H","M","A","I"})
// runs the public method of that name and argument count on a new instance of the hub class.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SelsaRen.Monitor.ServiceStandIn.SignalR
{
    public sealed partial class HubServer
    {
        /// <summary>
        /// The invocation's S field (caller state), which SignalR 2 reads and sends back in the
        /// result when a hub changes it, is ignored by this stub.
        /// </summary>
        private async Task DispatchSend(HttpListenerContext context)
        {
            string body = await ReadBody(context.Request).ConfigureAwait(false);
            string data = null;
            foreach (string field in body.Split('&'))
            {
                int equals = field.IndexOf('=');
                if (equals > 0 && WebUtility.UrlDecode(field.Substring(0, equals)) == "data")
                {
                    data = WebUtility.UrlDecode(field.Substring(equals + 1));
                }
            }
            JObject invocation = JObject.Parse(data);
            var result = new JObject { ["I"] = invocation["I"] };
            try
            {
                object value = await InvokeHubMethod(
                    (string)invocation["H"],
                    (string)invocation["M"],
                    invocation["A"] as JArray ?? new JArray(),
                    context.Request.QueryString["connectionToken"]).ConfigureAwait(false);
                if (value != null)
                {
                    result["R"] = JToken.FromObject(value, m_serializer);
                }
            }
            catch (Exception ex)
            {
                // This stub always sends the exception's own message in E, while SignalR 2 sends
                // only a generic error message unless detailed errors are enabled.
                result["E"] = Unwrap(ex).Message;
            }
            WriteJson(context, result);
        }

        private async Task<object> InvokeHubMethod(string hubName, string methodName, JArray args, string connectionId)
        {
            Type hubType;
            if (hubName == null || !m_hubTypes.TryGetValue(hubName, out hubType))
            {
                throw new InvalidOperationException(string.Format("'{0}' Hub could not be resolved.", hubName));
            }
            // Methods are matched only by name and argument count; the HubMethodName attribute
            // that SignalR 2 honours is not read here.
            MethodInfo method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => !m.IsSpecialName
                    && m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                    && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase)
                    && m.GetParameters().Length == args.Count);
            if (method == null)
            {
                throw new InvalidOperationException(string.Format(
                    "'{0}' method could not be resolved on hub '{1}' with {2} argument(s).", methodName, hubType.Name, args.Count));
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = args[i].ToObject(parameters[i].ParameterType, m_serializer);
            }

            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(connectionId);
            hub.Clients = new HubClients(this, hubType.Name, connectionId);
            hub.Groups = new GroupManager(this, hubType.Name);
            object returned = method.Invoke(hub, values);

            var task = returned as Task;
            if (task == null)
            {
                return returned;
            }
            await task.ConfigureAwait(false);
            Type returnType = method.ReturnType;
            return returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
                ? returnType.GetProperty("Result").GetValue(task)
                : null;
        }

        private static Exception Unwrap(Exception ex)
        {
            while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }
    }
}
