/*
 * Names four SQL Server performance areas with fixed values 0 to 3.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
  public enum SqlServerPerformance
  {
    SqlServerStatistics = 0,
    SqlServerMemory = 1,
    BufferAndPages = 2,
    Details = 3
  }
}
