/*
 * Names server-management tabs; their values run 0 to 4 in order.
 */
namespace SelsaRen.Monitor.Wpf.Views.Data.Enums
{
    public enum ManageServersControlTabType
    {
        Metrics,
        MaintenancePeriod,
        ManageDatabases,
        ManageDevices,
        Custom
    }
}
