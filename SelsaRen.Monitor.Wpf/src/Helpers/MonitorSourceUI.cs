using System;
using SelsaRen.Monitor.Shared.Scheduler;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Unique identifier for monitored source (device, instance or database)
    /// </summary>
    public class MonitorSourceUI
    {
        #region Properties

        /// <summary>
        /// Id of the machine
        /// </summary>
        private Guid MachineId { get; set; }

        /// <summary>
        /// Id of the monitored server
        /// </summary>
        private Guid? ServerId { get; set; }

        /// <summary>
        /// Id of the monitored database
        /// </summary>
        private Guid? DatabaseId { get; set; }

        /// <summary>
        /// Id of the monitored storage device
        /// </summary>
        private Guid? DeviceId { get; set; }

        /// <summary>
        /// Id of the monitored source (device, instance or database)
        /// </summary>
        public Guid SourceId { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the MonitorSourceUI class
        /// </summary>
        /// <param name="machineId">Id of the machine</param>
        /// <param name="serverId">Id of the monitored server</param>
        /// <param name="databaseId">Id of the monitored database</param>
        /// <param name="deviceId">Id of the monitored storage device</param>
        public MonitorSourceUI(Guid machineId, Guid? serverId = null, Guid? databaseId = null, Guid? deviceId = null)
        {
            MachineId = machineId;
            ServerId = serverId;
            DatabaseId = databaseId;
            DeviceId = deviceId;

            // Priority is database, then server, then device, then machine. For example, machine M
            // with server S gives S, adding database D gives D, and machine M with device V gives
            // V.
            SourceId = DatabaseId.HasValue
                    ? DatabaseId.Value
                    : ServerId ?? (DeviceId ?? MachineId);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the source ID by the specific type
        /// </summary>
        /// <param name="type">Type of the source asked</param>
        /// <returns>Correct id for the type provided</returns>
        public Guid? GetSourceByType(MeasurementType type)
        {
            // Devices have no branch here, so any type other than these three throws. The server
            // or database result is null when that id was not given.
            if (type == MeasurementType.Machine)
            {
                return MachineId;
            }

            if (type == MeasurementType.MonitoredServer)
            {
                return ServerId;
            }

            if (type == MeasurementType.MonitoredDatabase)
            {
                return DatabaseId;
            }

            throw new ArgumentException("Invalid type for source");
        }


        /// <summary>
        /// Converts the current monitor source to the source in a higher level
        /// </summary>
        /// <param name="type">Type of the source that needs to be converted</param>
        /// <returns>Monitor source UI with the IDs for the type</returns>
        public MonitorSourceUI ConvertAsTypeSource(MeasurementType type)
        {
            if (type == MeasurementType.Machine)
            {
                // The device id is kept so the machine-level source still identifies the device.
                return DeviceId == null ? new MonitorSourceUI(MachineId)
                                        : new MonitorSourceUI(MachineId, deviceId: DeviceId);
            }

            if (type == MeasurementType.MonitoredServer)
            {
                // The database and device ids are dropped, so SourceId becomes the server id, or
                // the machine id if there is no server.
                return new MonitorSourceUI(MachineId, ServerId);
            }

            if (type == MeasurementType.MonitoredDatabase)
            {
                return new MonitorSourceUI(MachineId, ServerId, DatabaseId);
            }

            throw new ArgumentException("Invalid type for source");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Is the instance a machine or not
        /// </summary>
        public bool IsMachine
        {
            // Also true for device sources, since only the server and database ids are checked.
            get { return ServerId == null && DatabaseId == null; }
        }

        /// <summary>
        /// Parent object ID
        /// </summary>
        public Guid ParentId
        {
            // When a database id is set, the server id is required, because .Value throws without
            // it. The parent of a server or device source is the machine.
            get { return DatabaseId != null ? ServerId.Value : MachineId; }
        }

        #endregion
    }
}
