/*
 * Data access for the ordered start entries of a workflow process, where each call runs one stored
 * procedure through the connection handling of BaseManager. Every query or command is bracketed by
 * EstablishConnection and ReleaseConnection, and the release sits in a finally block so it runs
 * even when the procedure throws. Ranks order the starts within a process: GetNextRank gives the
 * rank for a new entry, and ShuffleUp and ShuffleDown reorder entries by swapping ranks with an
 * adjacent entry and saving both.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Workflow;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
    ///<summary>
    /// Process <c>Starts</c> represents the entire collection of 
    /// <c>ProcessStart</c> object(s) as a strongly-typed
    /// object in an object-oriented environment.  
    /// </summary>
    public class ProcessStarts : BaseManager
    {
        ///<summary>
        /// Initializes a new instance of the Process Starts class.
        ///</summary>
        public ProcessStarts() : base() { }
    
        ///<summary>
        /// Initializes a new instance of the Process Starts class with the specified connection.
        ///</summary>
        public ProcessStarts(SqlConnection CurrentConnection) : base(CurrentConnection) { }
   
        ///<summary>
        /// Initializes a new instance of the Process Starts class with the specified connection and transaction.
        ///</summary>
        public ProcessStarts(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction) : base(CurrentConnection, CurrentTransaction) { }

        public ProcessStart[] GetAllProcessStartForProcessID(int ProcessID)
        {
            DataTable result = new DataTable(); 
 
            EstablishConnection();
            try
            {
                // The adapter is created and filled while the connection is held; rows are turned
                // into objects only after the finally block has released it.
                SqlDataAdapter q = CreateDataAdapter("coreWFProcessStartGetByProcessID");
                q.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ProcessID));
                q.Fill(result);
            }
            finally
            {
                ReleaseConnection();
            }

            // Manufacture the object
            System.Collections.Generic.List<ProcessStart> starts = new System.Collections.Generic.List<ProcessStart>();
            // A process with no starts yields an empty array, not null.
            foreach (DataRow r in result.Rows)
            {
                starts.Add(new ProcessStart(r));
            }
            return starts.ToArray();
        }

        public ProcessStart GetProcessStartByID(int ID)
        {
            DataTable result = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter q = CreateDataAdapter("coreWFProcessStartGetByID");
                q.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                q.Fill(result);
            }
            finally
            {
                ReleaseConnection();
            }

            // Manufacture the object
            if (result == null) return null;
            // No matching row returns null, which ShuffleUp and ShuffleDown test for before
            // swapping.
            if (result.Rows.Count < 1) return null;
            return new ProcessStart(result.Rows[0]);
        }

        public ProcessStart GetProcessStartByProcessAndRank(int ProcessID, int Rank)
        {
            DataTable result = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter q = CreateDataAdapter("coreWFProcessStartGetByProcessIDAndRank");
                q.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ProcessID));
                q.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@rank", SqlDbType.Int, 4, Rank));
                q.Fill(result);
            }
            finally
            {
                ReleaseConnection();
            }

            // Manufacture the object
            if (result == null) return null;
            if (result.Rows.Count < 1) return null;
            return new ProcessStart(result.Rows[0]);
        }

        public int GetNextRank(int ProcessID)
        {
            DataTable result = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter q = CreateDataAdapter("coreWFProcessStartGetNextRankForProcessID");
                q.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ProcessID));
                q.Fill(result);
            }
            finally
            {
                ReleaseConnection();
            }

            // Manufacture the object
            if (result == null) return 1;
            if (result.Rows.Count < 1) return 1;
            // The next rank is one above the last stored rank: LastRank 4 gives 5, and no row, or
            // a LastRank with no value mapped to 0, gives 1.
            int lastRank = SQLUtility.DBNull(result.Rows[0]["LastRank"], 0);
            return lastRank +1;
        }

        public void ShuffleUp (int ProcessStartID)
        {
            ProcessStart ps = GetProcessStartByID(ProcessStartID);
            if (ps == null) return;
            // Rank 1 is already first, so there is nothing above it to swap with.
            if (ps.Rank <= 1) return;
            ProcessStart previous = GetProcessStartByProcessAndRank(ps.FK_ProcessID, ps.Rank - 1);
            if (previous == null) return;
            // Swap example: ps at rank 3 and previous at rank 2 end at ranks 2 and 3, and each is
            // then saved by its own Save call.
            int prior = ps.Rank;
            ps.Rank = previous.Rank;
            previous.Rank = prior;
            Save(ps);
            Save(previous);
        }

        public void ShuffleDown(int ProcessStartID)
        {
            ProcessStart ps = GetProcessStartByID(ProcessStartID);
            if (ps == null) return;
            // No upper bound is checked here; the lookup for Rank + 1 returning null is what stops
            // the last entry from moving further down.
            ProcessStart next = GetProcessStartByProcessAndRank(ps.FK_ProcessID, ps.Rank + 1);
            if (next == null) return;
            int prior = ps.Rank;
            ps.Rank = next.Rank;
            next.Rank = prior;
            Save(ps);
            Save(next);
        }

        public int Save(ProcessStart ps)
        {
            EstablishConnection();
            SqlCommand q = CreateSqlCommand("coreWFProcessStartSave");
            // @id is in/out so that the procedure can write back the generated key for a new
            // entry.
            SqlParameter prmID = SQLUtility.ParameterInOut("@id", SqlDbType.Int, 4, ps.PK_ID);
            try
            {
                q.Parameters.Add(prmID);
                q.Parameters.Add(SQLUtility.ParameterIn("@FK_ProcessID", SqlDbType.Int, 4, ps.FK_ProcessID));
                q.Parameters.Add(SQLUtility.ParameterIn("@Rank", SqlDbType.Int, 4, ps.Rank));
                q.Parameters.Add(SQLUtility.ParameterIn("@Method", SqlDbType.NVarChar, 500, ps.Method));
                q.Parameters.Add(SQLUtility.ParameterIn("@PropertyBag", SqlDbType.NText, 16, ps.PropertyBag));
                q.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
            // A PK_ID of -1 marks an unsaved entry; it takes the key written back into @id, so
            // later saves of the same object pass that key instead of -1.
            if (ps.PK_ID == -1) ps.PK_ID = (int)prmID.Value;
            return ps.PK_ID;
        }

        public bool DeleteByID(int ID)
        {
            EstablishConnection();
            try
            {
                SqlCommand q = CreateSqlCommand("coreWFProcessStartDeleteByID");
                q.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                q.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
            // true is returned whenever ExecuteNonQuery does not throw, whether or not a row with
            // that ID existed.
            return true;
        }

    }
}
