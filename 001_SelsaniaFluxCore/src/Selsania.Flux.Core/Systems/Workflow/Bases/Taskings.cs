/*
 * Reads, saves and deletes Tasking rows keyed by process through stored procedures. Each method
 * opens the BaseManager connection and releases it in a finally block before any row is converted.
 * Save writes all of a Tasking's columns in one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>Data manager for Tasking.</summary>
	public class Taskings : BaseManager {
		public Taskings() {
		}

		/// <summary>
		/// Returns all taskings of one process in the procedure's row order. The result is an empty
		/// array when there are none.
		/// </summary>
		public Tasking[] GetTaskingsByProcessID(int ProcessID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFTaskingsGetByProcessID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ProcessID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			List<Tasking> tsks = new List<Tasking>();
			foreach (DataRow r in dt.Rows) {
				tsks.Add(new Tasking(r));
			}
			return tsks.ToArray();
		}

		public Tasking GetTaskingByID(int ID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFTaskingsGetByID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			// Returns null when no row comes back; only the first row is read.
			if (dt == null) return null;
			if (dt.Rows.Count < 1) return null;
			return new Tasking(dt.Rows[0]);
		}

		public int Save(Tasking t) {
			EstablishConnection();
			SqlCommand oSQLCommand = CreateSqlCommand("coreWFTaskingsSave");
			SqlParameter spPK_ID = SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, t.PK_ID);
			try {
				oSQLCommand.Parameters.Add(spPK_ID);
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@FK_ProcessID", System.Data.SqlDbType.Int, 4, t.FK_ProcessID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@TaskCaption", System.Data.SqlDbType.NVarChar, 500, t.TaskCaption));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@CSV_OperatorID", System.Data.SqlDbType.NVarChar, 500, t.CSV_OperatorID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@CSV_GroupID", System.Data.SqlDbType.NVarChar, 500, t.CSV_GroupID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@GetUserMethod", System.Data.SqlDbType.NVarChar, 500, t.GetUserMethod));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@SystemTask", System.Data.SqlDbType.Bit, 1, t.SystemTask));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@SystemExitAt", System.Data.SqlDbType.Int, 4, t.SystemExitAt));
				// Units are stored as their enum numbers (MINUTE 0 to YEAR 4), so renumbering
				// WorkflowTimescale would change the meaning of saved rows.
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@SystemExitAtUnit", System.Data.SqlDbType.Int, 4, (int)t.SystemExitAtUnit));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@ActivateTaskAt", System.Data.SqlDbType.Int, 4, t.ActivateTaskAt));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@ActivateTaskAtUnit", System.Data.SqlDbType.Int, 4, (int)t.ActivateTaskAtUnit));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@DeadlineTaskAt", System.Data.SqlDbType.Int, 4, t.DeadlineTaskAt));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@DeadlineTaskAtUnit", System.Data.SqlDbType.Int, 4, (int)t.DeadlineTaskAtUnit));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			// Only a tasking with PK_ID -1 takes the key returned in @id, and the object is
			// updated in place.
			if (t.PK_ID == -1)
				t.PK_ID = (int)spPK_ID.Value;
			return t.PK_ID;
		}

		/// <summary>
		/// Returns true whenever the procedure runs without throwing, whether or not a row with
		/// that ID existed. A database failure surfaces as the exception from ExecuteNonQuery.
		/// </summary>
		public bool DeleteByID(int ID) {
			EstablishConnection();
			try {
				SqlCommand oSQLCommand = CreateSqlCommand("coreWFTaskingsDeleteByID");
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			return true;
		}
	}
}
