/*
 * Loads, ranks and saves exit actions through stored procedures. Each call opens the BaseManager
 * connection and releases it in a finally block. GetNextRank yields the rank that follows the last
 * action of an exit path, and Save stores whatever Rank the action carries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>Data manager for ExitAction.</summary>
	public class ExitActions : BaseManager {
		public ExitActions() {
		}

		/// <summary>
		/// Returns every action of the exit path in the procedure's row order. The result is an
		/// empty array when there are none.
		/// </summary>
		public ExitAction[] GetExitActionsForExitPathID(int ExitPathID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFExitActionsGetByExitPathID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ExitPathID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			List<ExitAction> acts = new List<ExitAction>();
			foreach (DataRow r in dt.Rows) {
				acts.Add(new ExitAction(r));
			}
			return acts.ToArray();
		}

		public int GetNextRank(int ExitPathID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFExitActionsGetNextRankForExitPathID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ExitPathID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			// No row, or a NULL LastRank read as 0, gives rank 1. A LastRank of 3 gives 4.
			if (dt == null) return 1;
			if (dt.Rows.Count < 1) return 1;
			int lastRank = SQLUtility.DBNull(dt.Rows[0]["LastRank"], 0);
			return lastRank + 1;
		}

		public int Save(ExitAction a) {
			EstablishConnection();
			SqlCommand oSQLCommand = CreateSqlCommand("coreWFExitActionsSave");
			SqlParameter spPK_ID = SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, a.PK_ID);
			try {
				oSQLCommand.Parameters.Add(spPK_ID);
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@FK_ExitPathID", System.Data.SqlDbType.Int, 4, a.FK_ExitPathID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@Rank", System.Data.SqlDbType.Int, 4, a.Rank));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@Method", System.Data.SqlDbType.NVarChar, 500, a.Method));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@PropertyBag", System.Data.SqlDbType.NText, 16, a.PropertyBag));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			// Only an action with PK_ID -1 takes the key returned through the in/out @id. The same
			// object is updated and its key returned.
			if (a.PK_ID == -1)
				a.PK_ID = (int)spPK_ID.Value;
			return a.PK_ID;
		}
	}
}
