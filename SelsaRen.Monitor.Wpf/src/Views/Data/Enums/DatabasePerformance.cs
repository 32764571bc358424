/*
 * Names two database performance entries, numbered explicitly so reordering keeps their values.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
  public enum DatabasePerformance
  {
    General = 0,
    Details = 1,  
  }
}
