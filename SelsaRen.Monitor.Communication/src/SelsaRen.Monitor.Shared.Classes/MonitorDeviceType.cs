namespace SelsaRen.Monitor.Shared.Classes
{
    /// <summary>
    /// Kind of a machine device. Disk and Harddrive name the same physical disk (both are shown
    /// as "Disk name").
    /// </summary>
    public enum MonitorDeviceType
    {
        CPU = 0,
        Disk = 1,
        Harddrive = Disk,
        LogicalDisk = 2,
        NetworkAdapter = 3
    }
}
