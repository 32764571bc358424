/*
 * Names three performance groups with fixed values 0, 1 and 2.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
  public enum PerformanceGroup
  {
    SystemPerformance = 0,
    SqlServerPerformance = 1,
    DatabasePerformance = 2,  
  }
}
