/*
 * Reads, saves and deletes workflow definition records through stored procedures and returns
 * Definition objects built from the result rows. Every method wraps its database work in
 * EstablishConnection and ReleaseConnection from BaseManager. So a method can run on its own, or
 * share a connection and transaction given to a constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	public class Definitions : BaseManager {
		public Definitions() {
		}

		public Definitions(System.Data.SqlClient.SqlConnection CurrentConnection)
			: base(CurrentConnection) {
		}

		public Definitions(System.Data.SqlClient.SqlConnection CurrentConnection, System.Data.SqlClient.SqlTransaction CurrentTransaction)
			: base(CurrentConnection, CurrentTransaction) {
		}


		public Definition[] GetDefinitionsByHandlerID(string HandlerCodeID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFDefinitionsGetByHandler");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@HandlerCode", System.Data.SqlDbType.NVarChar, 50, HandlerCodeID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			// When no rows match, the result is an empty array, not null.
			List<Definition> defs = new List<Definition>();
			foreach (DataRow r in dt.Rows) {
				defs.Add(new Definition(r));
			}
			return defs.ToArray();
		}

		public Definition GetByID(int ID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			try {
				SqlDataAdapter sda = CreateDataAdapter("coreWFDefinitionsGetByID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				sda.Fill(dt);
			} finally {
				ReleaseConnection();
			}
			if (dt==null) return null;
			// Only the first row is used if the procedure returns more than one.
			if (dt.Rows.Count<1) return null;
			return new Definition(dt.Rows[0]);

		}
		public int Save(Definition def) {
			EstablishConnection();
			SqlCommand oSQLCommand = CreateSqlCommand("coreWFDefinitionsSave");
			// @id goes in and out: a PK_ID of -1 marks a new record, and the value read back from
			// @id becomes its key.
			SqlParameter spPK_ID = SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, def.PK_ID);
			try {
				oSQLCommand.Parameters.Add(spPK_ID);
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@HandlerCode", System.Data.SqlDbType.NVarChar, 50, def.HandlerCodeID));
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@DefName", System.Data.SqlDbType.NVarChar, 500, def.DefName));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			// Example: def.PK_ID is -1 before the call and @id is 12 after it, so def.PK_ID
			// becomes 12 and is returned; an existing id is kept unchanged.
			if (def.PK_ID == -1)
				def.PK_ID = (int)spPK_ID.Value;
			return def.PK_ID;
		}

		public bool DeleteByID(int ID) {
			EstablishConnection();
			try {
				SqlCommand oSQLCommand = CreateSqlCommand("coreWFDefinitionsDeleteByID");
				oSQLCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				oSQLCommand.ExecuteNonQuery();
			} finally {
				ReleaseConnection();
			}
			// Returns true whenever the command did not throw; errors surface as exceptions.
			return true;
		}

	}
}
