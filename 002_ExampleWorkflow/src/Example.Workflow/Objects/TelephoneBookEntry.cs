/*
 * Holds one telephone book entry as a plain data object. It is filled either property by property,
 * or in one step from a DataRow, where each column goes through SQLUtility.DBNull with the same
 * default its field starts with.
 */
using System.Data;

using Selsania.Flux.Core.Data;

namespace Example.Workflow.Objects
{
    /// <summary>
    /// A single telephone book entry, as read by the egTele* procedures
    /// </summary>
    public class TelephoneBookEntry
    {
        /// <summary>
        /// These initial values match the fallbacks the DataRow constructor passes to
        /// SQLUtility.DBNull, so an entry built empty and one read from a row start from the same
        /// defaults.
        /// </summary>
        private int _PK_ID = -1;
        private string _Name = "";
        private string _Tel = "";
        private int _State = 0;
        private string _Notes = "";
        private string _ApprovalHistory = "";
        private int _FK_WorkflowDefinition = -1;

        public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string Tel { get { return _Tel; } set { _Tel = value; } }
        public int State { get { return _State; } set { _State = value; } }
        public string Notes { get { return _Notes; } set { _Notes = value; } }
        public string ApprovalHistory { get { return _ApprovalHistory; } set { _ApprovalHistory = value; } }
        public int FK_WorkflowDefinition { get { return _FK_WorkflowDefinition; } set { _FK_WorkflowDefinition = value; } }

        public TelephoneBookEntry() { }

        /// <summary>
        /// Reads all seven columns by name, so the row must have every one of them; the DataRow
        /// indexer throws on a column name the table lacks.
        /// </summary>
        public TelephoneBookEntry(DataRow row)
        {
            _PK_ID = SQLUtility.DBNull(row["PK_ID"], -1);
            _Name = SQLUtility.DBNull(row["Name"], "");
            _Tel = SQLUtility.DBNull(row["Tel"], "");
            _State = SQLUtility.DBNull(row["State"], 0);
            _Notes = SQLUtility.DBNull(row["Notes"], "");
            _ApprovalHistory = SQLUtility.DBNull(row["ApprovalHistory"], "");
            _FK_WorkflowDefinition = SQLUtility.DBNull(row["FK_WorkflowDefinition"], -1);
        }
    }
}
