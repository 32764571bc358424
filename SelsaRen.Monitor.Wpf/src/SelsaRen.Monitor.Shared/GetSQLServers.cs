using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Linq;
using Microsoft.Win32;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Lists the SQL Server instances visible from this machine.
    /// </summary>
    public static class GetSQLServers
    {
        private const string InstanceNamesKey = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";
        private const string DefaultInstanceName = "MSSQLSERVER";

        /// <summary>
        /// Instances announced on the network (SQL Server Browser) plus, on Windows, the instances
        /// installed on this machine, as "MACHINE" for a default instance or "MACHINE\INSTANCE";
        /// without duplicates (ignoring case), sorted. A source that fails is logged and skipped,
        /// so the result may be empty, never null.
        /// </summary>
        public static string[] GetSqlServersCommon()
        {
            var servers = new List<string>();

            try
            {
                DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in sources.Rows)
                {
                    string serverName = row["ServerName"] as string;
                    string instanceName = row["InstanceName"] as string;
                    if (!string.IsNullOrEmpty(serverName))
                    {
                        servers.Add(FullName(serverName, instanceName));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SQL Server instances could not be enumerated on the network: {0}", ex.Message);
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    try
                    {
                        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                        using (RegistryKey key = baseKey.OpenSubKey(InstanceNamesKey))
                        {
                            if (key != null)
                            {
                                servers.AddRange(key.GetValueNames().Select(name => FullName(Environment.MachineName, name)));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Local SQL Server instances could not be read from the registry: {0}", ex.Message);
                    }
                }
            }

            return servers.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private static string FullName(string machineName, string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName) || instanceName.Equals(DefaultInstanceName, StringComparison.OrdinalIgnoreCase))
            {
                return machineName;
            }
            return machineName + "\\" + instanceName;
        }
    }
}
