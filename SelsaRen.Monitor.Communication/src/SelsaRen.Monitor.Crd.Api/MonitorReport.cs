using System;

namespace SelsaRen.Monitor.Crd.Api
{
    /// <summary>
    /// Report definition. FilterOptions combines the Filter_* flags: which lists (machines,
    /// instances, databases) the report offers, whether each allows several selections and
    /// whether a list is restricted to the selection in its parent list.
    /// </summary>
    public class MonitorReport
    {
        public const int Filter_Machine = 0x01;
        public const int Filter_Instance = 0x02;
        public const int Filter_Database = 0x04;
        /// <summary>
        /// Several machines can be selected.
        /// </summary>
        public const int Filter_EnableMultipleSelection = 0x08;
        public const int Filter_EnableMultipleSelection_Instance = 0x10;
        public const int Filter_EnableMultipleSelection_Database = 0x20;
        public const int Filter_RestrictInstancesToMachine = 0x40;
        public const int Filter_RestrictDatabasesToInstance = 0x80;

        /// <summary>
        /// Several machines, and the instances of the selected machines.
        /// </summary>
        public const int Filter_Machine_InstancesOfMachines = Filter_Machine | Filter_EnableMultipleSelection |
            Filter_Instance | Filter_EnableMultipleSelection_Instance | Filter_RestrictInstancesToMachine;

        /// <summary>
        /// One machine, and the instances of that machine.
        /// </summary>
        public const int Filter_InstancesOfMachine = Filter_Machine |
            Filter_Instance | Filter_EnableMultipleSelection_Instance | Filter_RestrictInstancesToMachine;

        public Guid Id { get; set; }

        public Guid CategoryId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Report definition text.
        /// </summary>
        public string Metadata { get; set; }

        public int FilterOptions { get; set; }
    }
}
