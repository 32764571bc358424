/*
 * Loads one machine's device configuration over a SignalR connection to the "MeasurementConfigHub"
 * hub and shows the devices in a view grouped by device type and sorted by type, then name. The
 * constructor starts the connection before loading the list, because loading and saving both go
 * through the same hub proxy. Saving sends only the devices flagged as modified and then reloads
 * the whole list. SelectAll is a tri-state value that both reflects and sets the devices' Enabled
 * flags, and Cleanup stops the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Administration;
using System.Windows.Data;
using SelsaRen.Monitor.Wpf.ViewModels.ManageDevices;
using Microsoft.AspNet.SignalR.Client;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class ManageDevicesViewModel : MonitorViewModelBase
    {
        RelayCommand m_cmdSaveDeviceConfigChanges;
        HubConnection m_hubConnection;
        IHubProxy m_configProxy;
        ConfigMachine m_machineConfig;
        ThreadSafeObservableCollection<MonitorDeviceUI> m_allDevices;

        public ManageDevicesViewModel(ConfigItem configItem)
        {
            m_machineConfig = configItem as ConfigMachine;

            // A null item skips both the connection and the load, so SelectAll keeps reporting
            // null.
            if (configItem == null)
                return;

            InitializeSignalrHubs();
            InitializeDeviceList();

            // Raised while the device load may still be pending; until the list exists the getter
            // returns null. InitializeDeviceList raises it again once the devices are loaded.
            RaisePropertyChanged(() => SelectAll);
        }

        /// <summary>
        /// Being async void, this runs without being awaited, so the constructor returns before the
        /// devices arrive. Each successful run builds a new collection and view, so a reload
        /// replaces the old list instead of merging into it.
        /// </summary>
        async void InitializeDeviceList()
        {
            IEnumerable<Crd.Api.PocoObjects.MonitorDevices> devices;
            try
            {
                devices = await m_configProxy.Invoke<IEnumerable<Crd.Api.PocoObjects.MonitorDevices>>("GetDevicesMachine", m_machineConfig.Id);
            }
            catch (Exception ex)
            {
                // Without a started connection the list stays as it was (none on first load).
                Logger.Error("Error when trying to initialize device list: {0}", ex.Message);
                return;
            }

            m_allDevices = new ThreadSafeObservableCollection<MonitorDeviceUI>();

            // The grouping and sort apply to this new view. For example, devices "B" and "A" of
            // type "Camera" appear under one Camera group as A, then B.
            CurrentDevicesView = (CollectionView)CollectionViewSource.GetDefaultView(m_allDevices);

            PropertyGroupDescription groupDescription = new PropertyGroupDescription("DeviceType");

            CurrentDevicesView.GroupDescriptions.Add(groupDescription);
            CurrentDevicesView.SortDescriptions.Add(new SortDescription("DeviceType", ListSortDirection.Ascending));
            CurrentDevicesView.SortDescriptions.Add(new SortDescription("DeviceName", ListSortDirection.Ascending));

            var devicesUI = devices.Select(p => new MonitorDeviceUI(p)).ToList();
            // A device enabled or disabled on its own changes the select-all state as well.
            devicesUI.ForEach(d => d.PropertyChanged += (s, e) => { if (e.PropertyName == "Enabled") RaisePropertyChanged(() => SelectAll); });
            m_allDevices.AddRange(devicesUI, true);
            // CurrentDevicesView is an auto-property that raises no notification itself, so
            // bindings only see the new view through this call.
            RaisePropertyChanged(() => CurrentDevicesView);
            RaisePropertyChanged(() => SelectAll);
        }

        public RelayCommand CmdSaveDeviceConfigChanges
        {
            get
            {
                if (m_cmdSaveDeviceConfigChanges == null)
                {
                    // The command is created on first access and reused after that.
                    m_cmdSaveDeviceConfigChanges = new RelayCommand(() =>
                    {
                        UpdateDeviceList();
                    }
                    );
                }

                return m_cmdSaveDeviceConfigChanges;
            }
        }

        async void UpdateDeviceList()
        {
            try
            {
                // The returned result is not examined, so only an exception is treated as a
                // failure.
                var updateResult = await m_configProxy.Invoke<HubActionResult>("UpdateDevices", m_machineConfig.Id, m_allDevices.Where(p => p.Modified).Select(p => p.Data).ToList());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while updating devices: {0}", ex.Message);
                MessageBox.Show(ex.Message, Properties.GuiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reloading after a successful save refreshes the devices from the hub, which clears
            // their modified state in the view.
            InitializeDeviceList();
        }


        public CollectionView CurrentDevicesView { get; set; }

        /// <summary>
        /// Returns false if no device is enabled, true if all are, and null for a mix. For example,
        /// two of three enabled gives null. An empty list gives false, because the first All check
        /// is true when there are no items.
        /// </summary>
        public Nullable<bool> SelectAll
        {
            get
            {
                if (m_allDevices != null)
                {
                    if (m_allDevices.All(d => !d.Enabled))
                        return false;

                    if (m_allDevices.All(d => d.Enabled))
                        return true;
                }

                return null;
            }
            set
            {
                if (m_allDevices != null)
                    foreach (var device in m_allDevices)
                        device.Enabled = value.HasValue ? value.Value : false;

                RaisePropertyChanged(() => SelectAll);
            }
        }

        /// <summary>
        /// Initialize SignalrHubs and start connection
        /// </summary>
        private void InitializeSignalrHubs()
        {
            try
            {
                m_hubConnection = GetNewHubConnection();

                if (m_hubConnection == null)
                    throw new Exception(Properties.GuiStrings.HubconnectionObjectIsMissing);

                m_configProxy = m_hubConnection.CreateHubProxy("MeasurementConfigHub");

                // This setting is process-wide and affects every HTTP endpoint, not just this hub.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;

                // Blocks the calling thread until the connection starts. If it fails, the proxy
                // still exists, so the later device load fails and logs instead.
                m_hubConnection.Start().Wait();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                Logger.Error("Problem when trying to initialize communication hubs inside the ManageDevicesViewModel: {0}", ex.Message);
            }
        }

        public override void Cleanup()
        {
            // The connection exists only if hub setup got as far as creating it.
            if (m_hubConnection != null)
                m_hubConnection.Stop();

            base.Cleanup();
        }
    }
}
