/*
 * Names five system performance areas with fixed values 0 to 4.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
  public enum SystemPerformance
  {
    CpuAndNetworking = 0,
    Paging = 1,
    Memory = 2,
    Disk = 3,
    Details = 4
  }//end enum
}
