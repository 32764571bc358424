namespace QueryExecutionPlanViewer
{
    using System.Collections.Generic;

    /// <summary>
    /// A showplan document (root element ShowPlanXML): its format version and its statements.
    /// </summary>
    public class ShowPlanXML
    {
        public ShowPlanXML()
        {
            Statements = new List<ShowPlanStatement>();
        }

        /// <summary>
        /// Showplan format version, e.g. "1.2"; QueryPlanView maps it to a ShowPlanXMLType.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Statements of all batches in document order; the statements in the branches of a
        /// conditional statement follow it as statements of their own.
        /// </summary>
        public List<ShowPlanStatement> Statements { get; private set; }
    }

    /// <summary>
    /// A statement of the plan with the operators at the top of its plan.
    /// </summary>
    public class ShowPlanStatement
    {
        public ShowPlanStatement()
        {
            RelOps = new List<RelOp>();
        }

        public string StatementText { get; set; }

        public List<RelOp> RelOps { get; private set; }
    }

    /// <summary>
    /// A plan operator (RelOp element) with its estimates and the operators that feed it.
    /// </summary>
    public class RelOp
    {
        public RelOp()
        {
            Children = new List<RelOp>();
        }

        public string PhysicalOp { get; set; }

        public string LogicalOp { get; set; }

        public double EstimateRows { get; set; }

        public double EstimatedTotalSubtreeCost { get; set; }

        public List<RelOp> Children { get; private set; }
    }
}
