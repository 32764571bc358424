/*
 * Wraps a MonitorDevices record for a bound list, reading and writing its fields on the wrapped
 * object itself. Changing Enabled also marks the wrapper as modified, so callers can find entries
 * whose state was toggled.
 */
using System;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.Classes;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.ManageDevices
{
    public class MonitorDeviceUI: NotifyPropertyChanged
    {
        /// <summary>
        /// Every property reads through this reference, so the device given to the constructor must
        /// not be null.
        /// </summary>
        private MonitorDevices m_device;
        private bool m_modified = false;

        public MonitorDeviceUI(MonitorDevices device)
        {
            m_device = device;
        }

        public MonitorDevices Data
        {
            get
            {
                return m_device;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_device.Enabled;
            }
            set
            {
                m_device.Enabled = value;
                // Modified becomes true on every assignment, even one that repeats the current
                // value; no other property here sets it.
                Modified = true;
                Notify<bool>(() => Enabled);
            }
        }

        public String DeviceName
        {
            get
            {
                // Disk entries get a display prefix while the setter stores the raw name, so a
                // disk named 0 reads back as Disk 0.
                if(DeviceType == MonitorDeviceType.Disk)
                    return String.Format("Disk {0}", m_device.DeviceName);
                else
                    return m_device.DeviceName;
            }
            set
            {
                m_device.DeviceName = value;
            }
        }

        public MonitorDeviceType DeviceType
        {
            get
            {
                return m_device.DeviceType;
            }
            set
            {
                m_device.DeviceType = value;
            }
        }

        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                m_modified = value;
                Notify<bool>(() => Modified);
            }
        }
    }
}
