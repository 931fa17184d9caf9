/*
 * Loads, saves and deletes task exit paths through stored procedures. It follows the same pattern
 * as Definitions: open or reuse the connection, run the procedure, release the connection in a
 * finally block, then build TaskExitPath objects from the rows. A path is tied to a tasking
 * through FK_TaskingID and carries a Caption, a uiTaskMethod string and a CSV_AllowedGroups
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {

	public class TaskExitPaths : BaseManager {
		public TaskExitPaths() {
		}

		public TaskExitPaths(System.Data.SqlClient.SqlConnection CurrentConnection)
			: base(CurrentConnection) {
		}

		public TaskExitPaths(System.Data.SqlClient.SqlConnection CurrentConnection, System.Data.SqlClient.SqlTransaction CurrentTransaction)
			: base(CurrentConnection, CurrentTransaction) {
		}


		/// <summary>
		/// Returns every exit path of one tasking, or an empty array if it has none.
		/// </summary>
		public TaskExitPath[] GetExitPathsForTaskingID(int TaskingID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFTaskExitPathsGetByTaskingID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, TaskingID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			List<TaskExitPath> paths = new List<TaskExitPath>();
			// Rows are kept in the order the procedure returns them.
			foreach (DataRow r in dt.Rows) {
				paths.Add(new TaskExitPath(r));
			}
			return paths.ToArray();
		}

		public TaskExitPath GetTaskExitPathByID(int ID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFTaskExitPathsGetByID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			// Returns null when the ID matches no row.
			if (dt==null) return null;
			if (dt.Rows.Count<1) return null;
			return new TaskExitPath(dt.Rows[0]);
		}

		public int Save(TaskExitPath t) {
			EstablishConnection();
			SqlCommand oSQLCommand = CreateSqlCommand("coreWFTaskExitPathsSave");
			// A PK_ID of -1 is sent for a new path, and the output value of @id then becomes its
			// key below.
			SqlParameter spPK_ID = SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, t.PK_ID);
			try {
				oSQLCommand.Parameters.Add(spPK_ID);
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@FK_TaskingID", System.Data.SqlDbType.Int, 4, t.FK_TaskingID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@Caption", System.Data.SqlDbType.NVarChar, 100, t.Caption));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@uiTaskMethod", System.Data.SqlDbType.NVarChar, 500, t.uiTaskMethod));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@CSV_AllowedGroups", System.Data.SqlDbType.NVarChar, 500, t.CSV_AllowedGroups));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			if (t.PK_ID == -1)
				t.PK_ID = (int)spPK_ID.Value;
			return t.PK_ID;
		}

		public bool DeleteByID(int ID) {
			EstablishConnection();
			try {
				SqlCommand oSQLCommand = CreateSqlCommand("coreWFTaskExitPathsDeleteByID");
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			// Returns true whenever the delete did not throw; it does not report whether a row
			// existed.
			return true;
		}
	}
}
