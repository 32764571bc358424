/*
 * Class with no members, so its instances carry no data.
 */
namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    public class MonitorClusterView
    {
    }
}
