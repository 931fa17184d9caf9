/*
 * Loads and stores telephone book entries through connection handling inherited from BaseManager.
 * Each read method opens the connection, fills a DataTable from a named adapter and releases the
 * connection in a finally block, so a failed fill still releases it. Only after that are the rows
 * wrapped as TelephoneBookEntry objects. Save sends every field of an entry with @id as an in/out
 * parameter, so it covers both inserts and updates, and DeleteByID removes an entry by its key.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Collections.Generic;

using Selsania.Flux.Core.Data;

namespace Example.Workflow.Objects
{
    /// <summary>
    /// Data access manager for telephone book rows, relying on the base class for connection,
    /// adapter and command creation.
    /// </summary>
    public class TelephoneBook : BaseManager
    {
        public TelephoneBook() : base() { }
        /// <summary>
        /// Passes a caller's existing connection, or connection and transaction, to the base class
        /// instead of using the parameterless form.
        /// </summary>
        public TelephoneBook(SqlConnection CurrentConnection) : base(CurrentConnection) { }
        public TelephoneBook(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction) : base(CurrentConnection, CurrentTransaction) { }

        /// <summary>
        /// Returns all of the telephone book entries
        /// </summary>
        /// <returns></returns>
        public TelephoneBookEntry[] GetAllTelephoneBook()
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                // The adapter takes no parameters, so every row the named query returns is loaded.
                SqlDataAdapter da = CreateDataAdapter("egTeleGetAll");
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }

            // Rows are converted only after the connection is released, so building the entries
            // does no database work; an empty result gives an empty array, not null.
            List<TelephoneBookEntry> Entries = new List<TelephoneBookEntry>();
            foreach (DataRow row in dt.Rows)
                Entries.Add(new TelephoneBookEntry(row));

            return Entries.ToArray();
        }

        /// <summary>
        /// Returns all the telephone book entries that pertain to a workflow definition.
        /// Again this data is held locally, thus by creating a relationship with the Workflow
        /// we created the opportunity to isolate this data for this workflow only.
        /// </summary>
        /// <returns></returns>
        public TelephoneBookEntry[] GetAllTelephoneBookForWF(int DefinitionID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("egTeleGetForWF");
                // The definition id filters the rows down to entries linked to one workflow
                // definition; CanBeDeleted in the handler uses the resulting count.
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@wfid",SqlDbType.Int, 4, DefinitionID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }

            List<TelephoneBookEntry> Entries = new List<TelephoneBookEntry>();
            foreach (DataRow row in dt.Rows)
                Entries.Add(new TelephoneBookEntry(row));

            return Entries.ToArray();
        }

        /// <summary>
        /// Returns all the telephone book entries that are approved.
        /// </summary>
        /// <returns></returns>
        public TelephoneBookEntry[] GetApprovedTelephoneBook()
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                // Same load-then-wrap pattern as GetAllTelephoneBook; which rows count as approved
                // is decided by the named query, not here.
                SqlDataAdapter da = CreateDataAdapter("egTeleGetApproved");
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }

            List<TelephoneBookEntry> Entries = new List<TelephoneBookEntry>();
            foreach (DataRow row in dt.Rows)
                Entries.Add(new TelephoneBookEntry(row));

            return Entries.ToArray();
        }

        /// <summary>
        /// Returns a telephone book entry from given id
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public TelephoneBookEntry GetTelephoneBookByID(int ID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("egTeleGetByID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }

            if (dt == null) return null;
            // No matching row gives null rather than an exception, so callers such as
            // SetStateValid must check for null.
            if (dt.Rows.Count < 1) return null;

            // Only the first row is used if the query returns more than one.
            return new TelephoneBookEntry(dt.Rows[0]);
        }

        /// <summary>
        /// Saves or updates a telephone book entry.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public int Save(TelephoneBookEntry e)
        {
            EstablishConnection();
            SqlCommand com = CreateSqlCommand("egTeleSave");
            // @id is sent both ways: the entry's current key goes in, and the command can write a
            // key back out for a new entry.
            SqlParameter outPar = SQLUtility.ParameterInOut("@id", SqlDbType.Int, 4, e.PK_ID);
            try
            {
                com.Parameters.Add(outPar);
                com.Parameters.Add(SQLUtility.ParameterIn("@Name", SqlDbType.NVarChar, 500, e.Name));
                com.Parameters.Add(SQLUtility.ParameterIn("@Tel", SqlDbType.NVarChar, 50, e.Tel));
                com.Parameters.Add(SQLUtility.ParameterIn("@State", SqlDbType.Int, 4, e.State));
                com.Parameters.Add(SQLUtility.ParameterIn("@Notes", SqlDbType.NText, 16, e.Notes));
                com.Parameters.Add(SQLUtility.ParameterIn("@ApprovalHistory", SqlDbType.NText, 16, e.ApprovalHistory));
                com.Parameters.Add(SQLUtility.ParameterIn("@FK_WorkflowDefinition", SqlDbType.Int, 4, e.FK_WorkflowDefinition));
                com.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
            // A key of -1 marks an unsaved entry, so only then is the output value copied back;
            // for example, a new entry saved with -1 that gets 42 back now holds 42 and returns
            // it. An existing entry keeps its own key.
            if (e.PK_ID == -1) e.PK_ID = (int)outPar.Value;
            return e.PK_ID;
        }

        /// <summary>
        /// deletes a telephone book entry
        /// </summary>
        /// <param name="PK_ID"></param>
        /// <returns></returns>
        public bool DeleteByID(int PK_ID)
        {
            // -1 is the unsaved marker, so nothing is sent to the database and false is returned.
            if (PK_ID == -1) return false;
            EstablishConnection();
            try
            {
                SqlCommand com = CreateSqlCommand("egTeleDelete");
                com.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, PK_ID));
                com.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
            // True means only that the delete command ran without throwing, whether or not a
            // matching row existed.
            return true;
        }
    }
}
