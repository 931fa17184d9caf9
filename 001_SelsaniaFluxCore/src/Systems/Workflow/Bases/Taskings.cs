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

		public Tasking[] GetTaskingsByProcessID(int ProcessID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			SqlDataAdapter sda = CreateDataAdapter("coreWFTaskingsGetByProcessID");
			sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ProcessID));
			sda.Fill(dt);
			ReleaseConnection();
			List<Tasking> tsks = new List<Tasking>();
			foreach (DataRow r in dt.Rows) {
				tsks.Add(new Tasking(r));
			}
			return tsks.ToArray();
		}

		public Tasking GetTaskingByID(int ID) {
			DataTable dt = new DataTable();
			EstablishConnection();
			SqlDataAdapter sda = CreateDataAdapter("coreWFTaskingsGetByID");
			sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
			sda.Fill(dt);
			ReleaseConnection();
			if (dt == null) return null;
			if (dt.Rows.Count < 1) return null;
			return new Tasking(dt.Rows[0]);
		}
	}
}
