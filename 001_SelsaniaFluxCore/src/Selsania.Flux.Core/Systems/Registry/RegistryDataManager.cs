/*
 * Reads and writes registry nodes through stored procedures and turns each result row into a
 * RegistryDataNode. Every call opens the BaseManager connection and releases it in a finally
 * block, so a failing procedure still frees it. Rows are converted only after the release. Save
 * stores one node and reports its key.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Registry
{
	/// <summary>
	/// Data access for the registry nodes (FK_ParentID -1 at the top).
	/// </summary>
	public class RegistryDataManager : BaseManager
	{
		public RegistryDataManager()
			: base()
		{
		}

		/// <summary>
		/// Returns the direct children of parentID in the order the procedure returns them. The
		/// result is an empty array when there are none.
		/// </summary>
		public RegistryDataNode[] GetChildrenFor(int parentID)
		{
			DataTable dt = new DataTable();
			EstablishConnection();
			try
			{
				SqlDataAdapter sda = CreateDataAdapter("coreRegistryGetChildren");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@parentid", SqlDbType.Int, 4, parentID));
				sda.Fill(dt);
			}
			finally
			{
				ReleaseConnection();
			}
			List<RegistryDataNode> nodes = new List<RegistryDataNode>();
			foreach (DataRow r in dt.Rows)
				nodes.Add(new RegistryDataNode(r));
			return nodes.ToArray();
		}

		public RegistryDataNode GetByID(int id)
		{
			DataTable dt = new DataTable();
			EstablishConnection();
			try
			{
				SqlDataAdapter sda = CreateDataAdapter("coreRegistryGetByID");
				sda.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, id));
				sda.Fill(dt);
			}
			finally
			{
				ReleaseConnection();
			}
			// Returns null when no row matches. If several rows come back, only the first is used.
			if (dt.Rows.Count < 1) return null;
			return new RegistryDataNode(dt.Rows[0]);
		}

		public int Save(RegistryDataNode node)
		{
			EstablishConnection();
			SqlCommand cmd = CreateSqlCommand("coreRegistrySave");
			// @id is an in/out parameter, so the key can come back from the procedure for a new
			// node.
			SqlParameter spPK_ID = SQLUtility.ParameterInOut("@id", SqlDbType.Int, 4, node.PK_ID);
			try
			{
				cmd.Parameters.Add(spPK_ID);
				cmd.Parameters.Add(SQLUtility.ParameterIn("@FK_ParentID", SqlDbType.Int, 4, node.FK_ParentID));
				cmd.Parameters.Add(SQLUtility.ParameterIn("@KeyName", SqlDbType.NVarChar, 200, node.KeyName));
				cmd.Parameters.Add(SQLUtility.ParameterIn("@KeyType", SqlDbType.Int, 4, node.KeyType));
				cmd.Parameters.Add(SQLUtility.ParameterIn("@ValueString", SqlDbType.NVarChar, 4000, node.ValueString));
				cmd.ExecuteNonQuery();
			}
			finally
			{
				ReleaseConnection();
			}
			// A PK_ID of -1 marks a new node, and only then is the output value of @id copied onto
			// it, updating the caller's object in place. For an existing node, the key passed in
			// is returned unchanged.
			if (node.PK_ID == -1)
				node.PK_ID = (int)spPK_ID.Value;
			return node.PK_ID;
		}
	}
}
