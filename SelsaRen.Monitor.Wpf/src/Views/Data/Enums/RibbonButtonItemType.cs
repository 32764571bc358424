/*
 * Names ribbon buttons, grouped by System, Sql and Database prefixes, valued 0 to 13.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
    public enum RibbonButtonItemType
    {
        SystemSummary,
        SystemCpuAndNetworking,
        /// <summary>
        /// Paging, Disk, Memory order differs from SystemPerformance, so values don't match.
        /// </summary>
        SystemPaging,
        SystemDisk,
        SystemMemory,
        SystemDetails,
        SqlSummary,
        SqlMemory,
        SqlBufferPaging,
        SqlStatistics,
        SqlDetails,
        DatabaseSummary,
        DatabaseGeneral,
        DatabaseDetails
       
    }//end enum
}
