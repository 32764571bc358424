/*
 * Holds the time range and the machine, instance and database selections that a report is
 * generated for. The constructor fixes Start and End, and nothing outside the class can change
 * them. The three lists are created once and exposed only as references, so callers fill or clear
 * them in place rather than replacing them.
 */
using System;
using System.Collections.Generic;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;

namespace SelsaRen.Monitor.Reporting.Model
{
    /// <summary>
    /// What a report is generated for: its time range and the machines, instances and databases
    /// selected for it.
    /// </summary>
    public class ReportParameters
    {
        /// <summary>
        /// These lists are never null, so readers need no null check, and an empty list means
        /// nothing is selected at that level.
        /// </summary>
        private readonly List<MonitorMachine> m_selectedMachines = new List<MonitorMachine>();
        private readonly List<MonitorServer> m_selectedServerInstances = new List<MonitorServer>();
        private readonly List<MonitorDatabase> m_selectedDatabases = new List<MonitorDatabase>();

        public ReportParameters(DateTimeOffset start, DateTimeOffset end)
        {
            Start = start;
            End = end;
        }

        public DateTimeOffset Start { get; private set; }

        public DateTimeOffset End { get; private set; }

        public List<MonitorMachine> SelectedMachines
        {
            get { return m_selectedMachines; }
        }

        public List<MonitorServer> SelectedServerInstances
        {
            get { return m_selectedServerInstances; }
        }

        public List<MonitorDatabase> SelectedDatabases
        {
            get { return m_selectedDatabases; }
        }
    }
}
