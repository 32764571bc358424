/*
 * Bundles what a chart needs about one data source: the measurement config, optional devices,
 * flags for line series, a separate vertical axis and multi-server charts, and a server-name map.
 * The private setters mean the values can't be changed from outside the class after construction.
 */
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;

namespace SelsaRen.Monitor.Wpf.ViewModels.Charts
{
    public class ChartDataSourceConfig
    {
        /// <summary>
        /// Looks up the measurement config by server, database and measurement ids; in demo mode no
        /// lookup is made and DataSource stays null.
        /// </summary>
        public ChartDataSourceConfig(Guid serverId,Guid databaseId, Guid measurementId, List<MonitorDevices> devices = null, bool isLineSeriesParam = true, bool useSeperateYAxisParam = true, bool isMultipleServersChart = false, Dictionary<Guid?,string> serverNames = null)
            :this(MainViewModel.IsInDemoMode ? null : ViewModelLocator.Main.GetMonitorMeasurementConfig(serverId,databaseId,measurementId), devices, isLineSeriesParam, useSeperateYAxisParam, isMultipleServersChart, serverNames)
        {
            
        }

        public ChartDataSourceConfig(MonitorMeasurementConfig ds, List<MonitorDevices> devices, bool isLineSeriesParam = true, bool useSeperateYAxisParam = true,bool isMultipleServersChart = false, Dictionary<Guid?,string> serverNames = null)
        {
            DataSource = ds;
            Devices = devices;
            IsLineSeries = isLineSeriesParam;
            UseSeperateYAxis = useSeperateYAxisParam;
            IsMultipleServersChart = isMultipleServersChart;
            ServerNamesDictionary = serverNames;
        }

        public MonitorMeasurementConfig DataSource { get; private set; }
        /// <summary>
        /// When this is null or empty, ChartViewModel builds one series without a device for this
        /// config; otherwise it builds one series per device.
        /// </summary>
        public List<MonitorDevices> Devices { get; private set; }
        public bool IsLineSeries { get; private set; }
        public bool UseSeperateYAxis { get; private set; }
        public bool IsMultipleServersChart { get; private set; }
        public Dictionary<Guid?,string> ServerNamesDictionary { get; private set; }
    }
}
