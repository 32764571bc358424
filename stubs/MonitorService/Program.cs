// Plain stand-in for the monitoring service (a server that polls SQL Servers, not rebuilt here):
// the program. It serves the in-memory store over WCF net.tcp through the project's own
// ServerCommunication and over the SignalR hubs until standard input closes or Ctrl+C is pressed.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.ServiceStandIn.Hubs;

namespace SelsaRen.Monitor.ServiceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = ConfigurationManager.AppSettings["host"];
            // SignalR is served on the configured host (this machine's other aliases as localhost), which
            // needs no URL reservation on Windows. The WCF client replaces these aliases by the machine
            // name, so WCF is served under it.
            string signalrHost = string.IsNullOrEmpty(host) || host == "(local)" || host == "." ? "localhost" : host;
            if (string.IsNullOrEmpty(host) || host == "localhost" || host == "(local)" || host == ".")
                host = Environment.MachineName;
            int wcfPort = ReadPort("wcfPort", 65446);
            int signalrPort = ReadPort("signalrPort", 39478);

            var store = new MonitorStore();
            // What the poller would have collected: the data file named in App.config, beside this
            // program unless its path is absolute (none when the name is empty or the file missing).
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["dataFile"] ?? string.Empty);
            if (File.Exists(dataFile))
            {
                store.Load(JsonConvert.DeserializeObject<PollerData>(File.ReadAllText(dataFile)));
                Console.WriteLine("Monitoring service stand-in: data from {0}", dataFile);
            }
            var service = new MonitorService(store);
            if (!ServerCommunication.Instance.Initialize(host, wcfPort, service))
            {
                Console.Error.WriteLine("Could not serve WCF on net.tcp://{0}:{1}/ (see the log).", host, wcfPort);
                return 1;
            }
            Console.WriteLine("Monitoring service stand-in: WCF on net.tcp://{0}:{1}/SelsaRenMonitorCommunication", host, wcfPort);

            // SignalR: the hubs over the same store are started here, on signalrPort.
            try
            {
                HubBridge.Start(store, service, signalrHost, signalrPort);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not serve SignalR on http://{0}:{1}/: {2}", signalrHost, signalrPort, e.Message);
                ServerCommunication.Instance.Stop();
                return 1;
            }
            Console.WriteLine("Monitoring service stand-in: SignalR hubs on http://{0}:{1}/signalr", signalrHost, signalrPort);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            if (Console.IsInputRedirected)
            {
                // Standard input is not a terminal: run until Ctrl+C or the process is ended.
                stop.WaitOne();
            }
            else
            {
                Console.WriteLine("Press Ctrl+C or close the input (Ctrl+D) to stop.");
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }

            service.NotifyClientsAboutStoppingService();
            HubBridge.Stop();
            ServerCommunication.Instance.Stop();
            Logger.Info("Monitoring service stand-in stopped.");
            return 0;
        }

        private static int ReadPort(string key, int defaultPort)
        {
            int port;
            return int.TryParse(ConfigurationManager.AppSettings[key], out port) ? port : defaultPort;
        }
    }
}
