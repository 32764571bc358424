/*
 * Declares every chart the data views can show as a shared static ChartViewModelData and groups
 * those charts into four lists. Each chart gets a key string equal to its field name, a title from
 * GuiStrings, an array of MeasurementGuid series plotted together, and a boolean flag. The lists
 * hold references to the chart instances above, and each of the 33 charts sits in exactly one
 * list. Static fields initialize in textual order, so the lists must stay below the charts they
 * name.
 */
using SelsaRen.Monitor.Wpf.Properties;
using System.Collections.Generic;
using SelsaRen.Monitor.Shared.Scheduler;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;


namespace SelsaRen.Monitor.Wpf.Views.Data
{
    /// <summary>
    /// Holds only static read-only fields; their constructor calls run once, before any of the
    /// fields is first read.
    /// </summary>
    public static class ChartsData
    {
        /// <summary>
        /// Combined chart with four series. Each of its measurements also has its own single-series
        /// chart below (FullScans, LazyWrites, CacheHitRatio, LockRequests), so one MeasurementGuid
        /// can feed several charts. It is the only entry in OverviewList.
        /// </summary>
        public static readonly ChartViewModelData ServerPerformance = new ChartViewModelData(
          "ServerPerformance", GuiStrings.SqlServerPerformance,
          new []
          {
                    MeasurementGuid.SqlFullScans, 
                    MeasurementGuid.SqlLazyWritesPerSec,
                    MeasurementGuid.SqlBufferCacheHitRatio, 
                    MeasurementGuid.SqlLockRequestsPerSec
          },
          false);

        /// <summary>
        /// Puts two series in one chart, as TargetMemory and PageReadsWrites also do; the array
        /// order is the order the series reach ChartViewModelData.
        /// </summary>
        public static readonly ChartViewModelData CpuTimeQueueLength = new ChartViewModelData(
          "CpuTimeQueueLength", GuiStrings.ProcessorTimeProcessorQueueLength,
          new []
          {
                    MeasurementGuid.PcProcessorPercentageProcessorTime,
                    MeasurementGuid.PcSystemProcessorQueueLength
          },
          false);

        /// <summary>
        /// First of nine charts whose last argument is true: this network chart and the eight
        /// physical-disk charts. Every processor, memory, paging, SQL Server and database chart
        /// passes false.
        /// </summary>
        public static readonly ChartViewModelData NetworkBytesTotal = new ChartViewModelData(
          "NetworkBytesTotal", GuiStrings.NetworkUtilization,
          new []
          {
                    MeasurementGuid.PcNetworkInterfaceBytesTotalPerSec
          },
          true);

        /// <summary>
        /// Pages per second and the next chart's page inputs per second are separate single-series
        /// charts; SysPerfList lists them the other way round, page inputs first.
        /// </summary>
        public static readonly ChartViewModelData PagesPerSec = new ChartViewModelData(
          "PagesPerSec", GuiStrings.PagesPerSecond,
          new []
          {
                    MeasurementGuid.PcMemoryPagesPerSec
          },
          false);

        public static readonly ChartViewModelData PageInputsPerSec = new ChartViewModelData(
          "PageInputsPerSec", GuiStrings.PageInputsPerSecond,
          new []
          {
                    MeasurementGuid.PcMemoryPagesInputPerSec
          },
          false);

        public static readonly ChartViewModelData PagingFileUsage = new ChartViewModelData(
          "PagingFileUsage", GuiStrings.PagingFileUsage,
          new []
          {
                    MeasurementGuid.PcPagingFilePercentageUsage
          },
          false);

        /// <summary>
        /// The eight physical-disk charts each wrap one counter. SysPerfList reorders them: bytes
        /// per read and write, then the two queue lengths, then seconds per read and write, then
        /// read and write bytes per second.
        /// </summary>
        public static readonly ChartViewModelData AverageBytesPerRead = new ChartViewModelData(
          "AverageBytesPerRead", GuiStrings.AverageBytesPerRead,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskAvgDiskBytesPerRead
          },
          true);

        public static readonly ChartViewModelData AverageDiskQueue = new ChartViewModelData(
          "AverageDiskQueue", GuiStrings.AverageDiskQueueLength,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskAvgDiskQueueLength
          },
          true);

        public static readonly ChartViewModelData AverageSecPerRead = new ChartViewModelData(
          "AverageSecPerRead", GuiStrings.AverageDiskSecondsPerRead,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskAvgDiskSecPerRead
          },
          true);

        public static readonly ChartViewModelData DiskReadBytesPerSec = new ChartViewModelData(
          "DiskReadBytesPerSec", GuiStrings.DiskReadBytesPerSec,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskReadBytesPerSec
          },
          true);

        public static readonly ChartViewModelData AverageBytesPerWrite = new ChartViewModelData(
          "AverageBytesPerWrite", GuiStrings.AverageBytesPerWrite,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskAvgDiskBytesPerWrite
          },
          true);

        public static readonly ChartViewModelData CurrentDiskQueue = new ChartViewModelData(
          "CurrentDiskQueue", GuiStrings.CurrentDiskQueueLength,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskCurrentDiskQueueLength
          },
          true);

        public static readonly ChartViewModelData AverageSecPerWrite = new ChartViewModelData(
          "AverageSecPerWrite", GuiStrings.AverageDiskSecondsPerWrite,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskAvgDiskSecPerWrite
          },
          true);

        public static readonly ChartViewModelData DiskWriteBytesPerSec = new ChartViewModelData(
          "DiskWriteBytesPerSec", GuiStrings.DiskWriteBytesPerSec,
          new []
          {
                    MeasurementGuid.PcPhysicalDiskWriteBytesPerSec
          },
          true);

        /// <summary>
        /// Declared after the disk charts and also placed last in SysPerfList, but its flag is
        /// false, unlike theirs.
        /// </summary>
        public static readonly ChartViewModelData Memory = new ChartViewModelData(
          "Memory", GuiStrings.AvailableMegabytesOfMemory,
          new []
          {
                    MeasurementGuid.PcMemoryAvailableMBytes
          },
          false);

        /// <summary>
        /// Every chart from here through PageSplits goes into ServerPerfList, in an order that
        /// differs from this declaration order.
        /// </summary>
        public static readonly ChartViewModelData LockRequests = new ChartViewModelData(
          "LockRequests", GuiStrings.LockRequestsPerSecond,
          new []
          {
                    MeasurementGuid.SqlLockRequestsPerSec
          },
          false);

        public static readonly ChartViewModelData Deadlocks = new ChartViewModelData(
          "Deadlocks", GuiStrings.DeadlocksPerSecond,
          new []
          {
                    MeasurementGuid.SqlDeadlocks
          },
          false);

        public static readonly ChartViewModelData UserConnections = new ChartViewModelData(
          "UserConnections", GuiStrings.UserConnections,
          new []
          {
                    MeasurementGuid.SqlUserConnections
          },
          false);

        public static readonly ChartViewModelData LazyWrites = new ChartViewModelData(
          "LazyWrites", GuiStrings.LazyWritesPerSecond,
          new []
          {
                    MeasurementGuid.SqlLazyWritesPerSec
          },
          false);

        public static readonly ChartViewModelData FreeStalls = new ChartViewModelData(
          "FreeStalls", GuiStrings.FreeListStallsPerSecond,
          new []
          {
                    MeasurementGuid.SqlFreeListStalls
          },
          false);

        public static readonly ChartViewModelData FullScans = new ChartViewModelData(
          "FullScans", GuiStrings.FullScansPerSecond,
          new []
          {
                    MeasurementGuid.SqlFullScans
          },
          false);

        public static readonly ChartViewModelData LongestTransaction = new ChartViewModelData(
          "LongestTransaction", GuiStrings.LongestRunningTransaction,
          new []
          {
                    MeasurementGuid.SqlLongestRunningTransaction
          },
          false);

        public static readonly ChartViewModelData BatchRequests = new ChartViewModelData(
          "BatchRequests", GuiStrings.BatchRequestsPerSecond,
          new []
          {
                    MeasurementGuid.SqlBatchRequestsPerSec
          },
          false);

        /// <summary>
        /// Total and target server memory share one chart as two series, in that order.
        /// </summary>
        public static readonly ChartViewModelData TargetMemory = new ChartViewModelData(
          "TargetMemory", GuiStrings.TotalServerMemoryTargetServerMemoryPair,
          new []
          {
                    MeasurementGuid.SqlTotalServerMemory, 
                    MeasurementGuid.SqlTargetServerMemory
          },
          false);

        public static readonly ChartViewModelData MemoryGrantsPending = new ChartViewModelData(
          "MemoryGrantsPending", GuiStrings.MemoryGrantsPending,
          new []
          {
                    MeasurementGuid.SqlMemoryGrantsPending
          },
          false);

        /// <summary>
        /// Page reads and page writes per second share one chart as two series, reads first.
        /// </summary>
        public static readonly ChartViewModelData PageReadsWrites = new ChartViewModelData(
          "PageReadsWrites", GuiStrings.PageReadsWritesPerSecond,
          new []
          {
                    MeasurementGuid.SqlPageReadsPerSec, 
                    MeasurementGuid.SqlPageWritesPerSec
          },
          false);

        public static readonly ChartViewModelData CacheHitRatio = new ChartViewModelData(
          "CacheHitRatio", GuiStrings.BufferCacheHitRatio,
          new []
          {
                    MeasurementGuid.SqlBufferCacheHitRatio
          },
          false);

        public static readonly ChartViewModelData PageLifeExpectancy = new ChartViewModelData(
          "PageLifeExpectancy", GuiStrings.PageLifeExpectancy,
          new []
          {
                    MeasurementGuid.SqlBufferPageLifeExpectancy
          },
          false);

        public static readonly ChartViewModelData PageSplits = new ChartViewModelData(
          "PageSplits", GuiStrings.PageSplitsPerSecond,
          new []
          {
                    MeasurementGuid.SqlPageSplitsPerSec
          },
          false);

        /// <summary>
        /// The four database file charts go only into DbPerfList, in the same order as declared
        /// here.
        /// </summary>
        public static readonly ChartViewModelData DbDataSize = new ChartViewModelData(
          "DbDataSize", GuiStrings.DataFileSize,
          new []
          {
                    MeasurementGuid.DbDataSize
          },
          false);

        public static readonly ChartViewModelData DbTotalSize = new ChartViewModelData(
          "DbTotalSize", GuiStrings.TotalSize,
          new []
          {
                    MeasurementGuid.DbTotalSize
          },
          false);

        public static readonly ChartViewModelData DbLogSize = new ChartViewModelData(
          "DbLogSize", GuiStrings.LogFileSize,
          new []
          {
                    MeasurementGuid.DbLogSize
          },
          false);

        public static readonly ChartViewModelData DbLogGrowths = new ChartViewModelData(
          "DbLogGrowths", GuiStrings.LogGrowths,
          new []
          {
                    MeasurementGuid.DbLogGrowths
          },
          false);

        /// <summary>
        /// If a list were moved above a chart it names, that entry would be stored as null, because
        /// the chart field is not yet assigned when the list initializer runs.
        /// </summary>
        public static readonly List<ChartViewModelData> OverviewList = new List<ChartViewModelData>() 
        {
            ServerPerformance
        };

        /// <summary>
        /// Fourteen system charts. Anyone enumerating the list sees this order, not the declaration
        /// order. readonly fixes the field to this List instance, but entries can still be added or
        /// removed.
        /// </summary>
        public static readonly List<ChartViewModelData> SysPerfList = new List<ChartViewModelData>() 
        {
            CpuTimeQueueLength,
            NetworkBytesTotal, 
            PagingFileUsage,
            PageInputsPerSec,
            PagesPerSec,
            AverageBytesPerRead,
            AverageBytesPerWrite,
            AverageDiskQueue,
            CurrentDiskQueue,
            AverageSecPerRead,
            AverageSecPerWrite,
            DiskReadBytesPerSec,
            DiskWriteBytesPerSec,
            Memory
        };

        /// <summary>
        /// Fourteen SQL Server charts, from batch requests to page splits. The four single-series
        /// charts that repeat ServerPerformance's series are spread through this list.
        /// </summary>
        public static readonly List<ChartViewModelData> ServerPerfList = new List<ChartViewModelData>() 
        {
            BatchRequests,
            LongestTransaction,
            FullScans,
            FreeStalls,
            LazyWrites,
            LockRequests,
            Deadlocks,
            UserConnections,
            TargetMemory,
            MemoryGrantsPending,
            CacheHitRatio,
            PageLifeExpectancy,
            PageReadsWrites,
            PageSplits
        };

        /// <summary>
        /// Four database charts. With the other lists this covers all 33 charts once each (1 + 14 +
        /// 14 + 4).
        /// </summary>
        public static readonly List<ChartViewModelData> DbPerfList = new List<ChartViewModelData>() 
        {
            DbDataSize,
            DbTotalSize,
            DbLogSize,
            DbLogGrowths
        };
    }
}
