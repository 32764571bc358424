/*
 * Class with no members, so its instances carry no settings.
 */
namespace SelsaRen.Monitor.Shared.Classes
{
    public class ServiceOptions
    {
    }
}
