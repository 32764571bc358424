/*
 * Names main tabs; Overview comes first, so it is the default value.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
    public enum MainControlTabType
    {
        Overview,
        SystemPerformance,
        ServerPerformance,
        DatabasePerformance,
        QueryAnalyze,
        Custom
    }
}
