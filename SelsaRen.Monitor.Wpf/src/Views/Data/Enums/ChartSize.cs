/*
 * Names three chart sizes; unnumbered, so reordering changes their values.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
  public enum ChartSize
  {
    Default,
    Medium,
    Large,
  }
}//end enum
