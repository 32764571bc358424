/*
 * Fixed Ids of the built-in measurements. Code recognises a particular metric by comparing a
 * MonitorMeasurement.Id, or a MeasurementId on configurations, alerts and measured values, against
 * these fields. Guid has no compile-time constant form, so they are static readonly fields parsed
 * once when the class is first used. They cannot be used as switch case labels and are compared
 * with == or Equals instead. Each value is the identity of its metric, so changing one breaks the
 * link to every record that carries the old Id.
 */
using System;

namespace SelsaRen.Monitor.Shared.Scheduler
{
    /// <summary>
    /// Ids of the built-in measurements.
    /// </summary>
    public static class MeasurementGuid
    {
        /// <summary>
        /// The fields are kept in case-insensitive alphabetical order of their names, so the place
        /// of a new field follows from its name.
        /// </summary>
        public static readonly Guid AlwaysOnNodeRoleChange = new Guid("D6FE8210-6179-461E-93ED-248910748C33");
        /// <summary>
        /// Each literal uses the hyphenated 32-hex-digit form, which the Guid constructor parses in
        /// any letter case. A malformed literal would throw a TypeInitializationException on first
        /// use of any field, and the class would stay unusable.
        /// </summary>
        public static readonly Guid DbDatabaseStatus = new Guid("43E67699-4939-4B4B-99C7-7094B54E4A42");
        public static readonly Guid DbDataSize = new Guid("D01BE286-4081-4DDD-81E0-70AA307B2AC6");
        public static readonly Guid DbLogGrowths = new Guid("C1BEC027-EE10-4B5A-ACB6-78A5D04B7865");
        public static readonly Guid DbLogSize = new Guid("87A05F27-53E5-4784-A3C5-6D7828F4D1B0");
        public static readonly Guid DbTotalSize = new Guid("3B1EFF47-A148-4988-93DD-3E11E8BCA8AB");
        /// <summary>
        /// The fields are readonly and Guid is a value type, so no caller can change these Ids.
        /// </summary>
        public static readonly Guid NumberOfProcessors = new Guid("205525A2-D86A-4CF0-8EAF-B4C1F4CA44CA");
        public static readonly Guid OsVersion = new Guid("B0BFC6A8-5164-40CC-A0FA-4844D6FFD196");
        /// <summary>
        /// Each value must differ from all the others. Nothing here checks this, and two equal
        /// literals would make two names match the same measurement.
        /// </summary>
        public static readonly Guid PcMemoryAvailableMBytes = new Guid("DA97E2C6-6D23-4B33-854F-1B8F0389484B");
        public static readonly Guid PcMemoryPagesInputPerSec = new Guid("3F3EFAEF-CBE0-488B-A0B0-C1DE2FA84624");
        public static readonly Guid PcMemoryPagesPerSec = new Guid("7AFE3EE5-835B-4C40-B98B-E087E53531E9");
        public static readonly Guid PcNetworkInterfaceBytesTotalPerSec = new Guid("76A73B64-2BD7-40F0-AE90-D412200019F8");
        public static readonly Guid PcPagingFilePercentageUsage = new Guid("B3B83436-9143-4788-83BD-12EC36CF5C91");
        public static readonly Guid PcPhysicalDiskAvgDiskBytesPerRead = new Guid("B322148E-7C88-43E9-8938-BB69C4DE97AB");
        public static readonly Guid PcPhysicalDiskAvgDiskBytesPerWrite = new Guid("8939454C-AF93-471C-92CF-0CE92E082564");
        public static readonly Guid PcPhysicalDiskAvgDiskQueueLength = new Guid("C4C5F3D8-C929-4919-99E7-B5E29D795AB6");
        public static readonly Guid PcPhysicalDiskAvgDiskSecPerRead = new Guid("AFBF7301-8A91-45DB-91E5-D55F3E545A9F");
        public static readonly Guid PcPhysicalDiskAvgDiskSecPerWrite = new Guid("742EA317-168F-465E-AD40-71E012023BE4");
        public static readonly Guid PcPhysicalDiskCurrentDiskQueueLength = new Guid("17435033-3EDE-48F9-8863-3B07C17DB67E");
        public static readonly Guid PcPhysicalDiskReadBytesPerSec = new Guid("3BB0F03A-9B5D-4B86-A333-AA766F3D6865");
        public static readonly Guid PcPhysicalDiskWriteBytesPerSec = new Guid("8F2B8435-2A4F-495E-9EB8-D0E4FA73422C");
        public static readonly Guid PcProcessorPercentageProcessorTime = new Guid("BD253339-9C0D-4789-A814-C7A70454D5C5");
        public static readonly Guid PcSystemProcessorQueueLength = new Guid("93F6FB7A-8AC9-4AE3-A046-8CB743E37FB8");
        /// <summary>
        /// Comparison is by value, so MeasurementGuid.SqlBatchRequestsPerSec == measurement.Id is
        /// true for any Guid parsed from the same digits, whatever their letter case.
        /// </summary>
        public static readonly Guid SqlBatchRequestsPerSec = new Guid("0FDB136E-FDD4-4D55-ABD6-146D31AD759A");
        public static readonly Guid SqlBufferCacheHitRatio = new Guid("858797EF-4073-426E-8BBD-0AB74ED64773");
        public static readonly Guid SqlBufferPageLifeExpectancy = new Guid("C363DF43-B1E6-4194-960E-AD0C16D62845");
        public static readonly Guid SqlDeadlocks = new Guid("37FE861E-919B-4183-BB99-C2DCF8946899");
        public static readonly Guid SqlFreeListStalls = new Guid("E910C41B-FCA1-498E-867F-FA569154B756");
        public static readonly Guid SqlFullScans = new Guid("3483755D-C074-45C2-AF1A-BBA1F1347489");
        public static readonly Guid SqlIsClustered = new Guid("ED4568CF-B098-4CAB-9FA1-DCFE4357800B");
        public static readonly Guid SqlLazyWritesPerSec = new Guid("359F6F57-2ABC-41E2-9343-58EAAA7123C8");
        public static readonly Guid SqlLockRequestsPerSec = new Guid("651DF980-A8DD-4870-B866-AA86BA560F23");
        public static readonly Guid SqlLongestRunningTransaction = new Guid("2C9F5EEB-7E69-4B09-94A8-4131356B514B");
        public static readonly Guid SqlMaximumServerMemory = new Guid("1C4CC2C1-DE9E-4065-BA20-9E9C5D40A052");
        public static readonly Guid SqlMemoryGrantsPending = new Guid("5C2A1BDA-4551-4D09-AB4A-D2AFC1646FFC");
        public static readonly Guid SqlMinimumServerMemory = new Guid("AAD9BC47-3DC0-44EF-A98F-8ED2CBAEDB72");
        public static readonly Guid SqlNetworkPackageSize = new Guid("84E23D6B-0267-4032-99B6-64A3F0D657DF");
        public static readonly Guid SqlPageReadsPerSec = new Guid("A4BDCC9A-D3B3-4168-8D45-BC94E2E53141");
        public static readonly Guid SqlPageSplitsPerSec = new Guid("03A641D0-6424-4761-AB72-EB51B1D8419E");
        public static readonly Guid SqlPageWritesPerSec = new Guid("6F968498-09E1-44EC-8FF1-E3337A969909");
        public static readonly Guid SqlRemoteLoginTimeout = new Guid("181D1565-0404-4939-8D45-43CB11E3A84D");
        /// <summary>
        /// Guid.ToString() and Json.NET write lowercase text, so a string compared with the
        /// uppercase literal will not match. Compare the values as Guid instead.
        /// </summary>
        public static readonly Guid SqlServerAvailability = new Guid("946CB09E-22A0-46FB-8235-D06CDEFB03B8");
        public static readonly Guid SqlServerStartTime = new Guid("4E286C1D-BA1C-45A9-A87E-38E69944C9D5");
        public static readonly Guid SqlServerVersion = new Guid("99BCD533-80D5-4D61-95FD-1C88C2C94DFA");
        public static readonly Guid SqlTargetServerMemory = new Guid("64BE6C49-3F6A-43F1-B6BB-9E64F833D58A");
        public static readonly Guid SqlTotalServerMemory = new Guid("BB65791F-458D-49FB-9670-7E82CB261B4E");
        public static readonly Guid SqlUserConnections = new Guid("B5B4B732-FC69-4F05-BC77-F56DB312E5E4");
        public static readonly Guid SqlWaitStats = new Guid("FCDB194A-8E33-412F-8527-79238698CFDF");
        /// <summary>
        /// Static fields initialize in textual order, but none of them depends on another, so
        /// reordering them changes nothing.
        /// </summary>
        public static readonly Guid SystemMemory = new Guid("25BBB4BC-1463-4BC0-B938-21366BA93A2A");
    }
}
