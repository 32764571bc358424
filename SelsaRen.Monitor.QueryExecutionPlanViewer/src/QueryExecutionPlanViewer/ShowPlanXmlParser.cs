namespace QueryExecutionPlanViewer
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Reads SQL Server showplan XML files (.sqlplan).
    /// </summary>
    public static class ShowPlanXmlParser
    {
        private static readonly XNamespace ShowPlanNamespace = "http://schemas.microsoft.com/sqlserver/2004/07/showplan";

        private static readonly XName RelOpName = ShowPlanNamespace + "RelOp";

        private static readonly XName StatementsName = ShowPlanNamespace + "Statements";

        /// <summary>
        /// Loads the plan in the file at path; null when the file is no showplan XML (malformed XML
        /// or another root element). A missing or unreadable file throws. The text encoding comes from
        /// the byte order mark (UTF-8 without one), not from the XML declaration: plans saved by
        /// SQL Server Management Studio declare utf-16 while those written by the console are UTF-8.
        /// </summary>
        public static ShowPlanXML Load(string path)
        {
            XDocument document;
            try
            {
                using (var reader = new StreamReader(path))
                {
                    document = XDocument.Load(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }

            XElement root = document.Root;
            if (root.Name != ShowPlanNamespace + "ShowPlanXML")
            {
                return null;
            }

            var plan = new ShowPlanXML { Version = (string)root.Attribute("Version") };
            // A statement is any element directly inside a Statements element (StmtSimple, StmtCond,
            // StmtCursor, ...), taken in document order.
            foreach (XElement element in root.Descendants())
            {
                if (element.Parent.Name == StatementsName)
                {
                    var statement = new ShowPlanStatement { StatementText = (string)element.Attribute("StatementText") };
                    CollectRelOps(element, statement.RelOps);
                    plan.Statements.Add(statement);
                }
            }
            return plan;
        }

        /// <summary>
        /// Adds the operators nearest below element (not below another operator and not inside a
        /// nested Statements element) to relOps.
        /// </summary>
        private static void CollectRelOps(XElement element, List<RelOp> relOps)
        {
            foreach (XElement child in element.Elements())
            {
                if (child.Name == RelOpName)
                {
                    relOps.Add(ReadRelOp(child));
                }
                else if (child.Name != StatementsName)
                {
                    CollectRelOps(child, relOps);
                }
            }
        }

        private static RelOp ReadRelOp(XElement element)
        {
            var relOp = new RelOp
            {
                PhysicalOp = (string)element.Attribute("PhysicalOp"),
                LogicalOp = (string)element.Attribute("LogicalOp"),
                EstimateRows = (double?)element.Attribute("EstimateRows") ?? 0,
                EstimatedTotalSubtreeCost = (double?)element.Attribute("EstimatedTotalSubtreeCost") ?? 0
            };
            CollectRelOps(element, relOp.Children);
            return relOp;
        }
    }
}
