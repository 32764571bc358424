/*
 * Severity levels run from Low 0 to High 2; AlertState has only Unchecked.
 */
namespace SelsaRen.Monitor.Shared.Crd
{
    public enum AlertSeverity
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    public enum AlertState
    {
        Unchecked = 0
    }
}
