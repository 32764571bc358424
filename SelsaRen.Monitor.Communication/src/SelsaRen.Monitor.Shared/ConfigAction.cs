namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Change sent (as int) with a server or group change notification.
    /// </summary>
    public enum ConfigAction
    {
        Add = 0,
        Delete = 1,
        Modify = 2,
        DatabasesChanged = 3
    }
}
