using System;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Systems.Security
{
	/// <summary>
	/// A manager class for the AdministrationGroup Code Bases
	/// </summary>
	public class AdministrationGroups : Data.BaseManager
	{
		/// <summary>
		/// A new instance of the AdministrationGroups class, all required DB Transactions handled internally
		/// </summary>
		public AdministrationGroups()
		{

		}

		/// <summary>
		/// A new instance of the AdministrationGroups class, using the supplied connection
		/// </summary>
		/// <param name="CurrentConnection">The SQL Connection to use</param>
		public AdministrationGroups(System.Data.SqlClient.SqlConnection CurrentConnection)
			: base(CurrentConnection)
		{

		}

		/// <summary>
		/// A new instance of the AdministrationGroups class, using the supplied connection and transaction
		/// </summary>
		/// <param name="CurrentConnection">The SQL Connection to use</param>
		/// <param name="CurrentTransaction">The SQL Transaction to use</param>
		public AdministrationGroups(System.Data.SqlClient.SqlConnection CurrentConnection, System.Data.SqlClient.SqlTransaction CurrentTransaction)
			: base(CurrentConnection,CurrentTransaction)
		{

		}


		/// <summary>
		/// Gets all the available groups
		/// </summary>
		/// <returns>
		/// An array of type AdministrationGroup, which will be empty if no groups were found
		/// </returns>
		public AdministrationGroup[] GetAllGroups()
		{
			List<AdministrationGroup> Groups = new List<AdministrationGroup>();

			// Get the data
			System.Data.DataTable dt = new System.Data.DataTable();
			// EstablishConnection runs before the try, so ReleaseConnection runs only if
			// connecting succeeded.
			this.EstablishConnection();
			try
			{
				System.Data.SqlClient.SqlDataAdapter Adapter = base.CreateDataAdapter("coreAdminGroupsGetAll");
				Adapter.Fill(dt);
			}
			finally
			{
				// Releasing in finally means the connection is released even when Fill throws.
				this.ReleaseConnection();
			}

			// Translate it into an Array of AdministrationGroup objects
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				// Rows are converted from the in-memory table after release, so no connection is
				// held while objects are built.
				Groups.Add(new AdministrationGroup(dr));
			}

			// Return the array of Groups
			return Groups.ToArray();
			
		}

		/// <summary>
		/// Gets an AdministrationGroup identified by the supplied GroupID
		/// </summary>
		/// <param name="GroupID">The GroupID (PK_ID) to search for</param>
		/// <returns>
		/// An AdministrationGroup reference or NULL if the GroupID was not found
		/// </returns>
		public AdministrationGroup GetGroupByID(int GroupID)
		{
			// Get the data
			System.Data.DataTable dt = new System.Data.DataTable();
			this.EstablishConnection();
			try
			{
				System.Data.SqlClient.SqlDataAdapter Adapter = base.CreateDataAdapter("coreAdminGroupsGetByID");
                Adapter.SelectCommand.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, GroupID));
				Adapter.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			// Verify, and return
			if (dt == null) return null;
			// Only the first row is used if the procedure returns more than one.
			if (dt.Rows.Count < 1) return null;
			return new AdministrationGroup(dt.Rows[0]);
		}

		/// <summary>
		/// Gets all the groups to whom a User belongs. The group Users table is used to determine the grouping
		/// </summary>
		/// <param name="UserID">The UserID to check</param>
		/// <returns>
		/// An array of type AdministrationGroup, which will be empty if no groups were found
		/// </returns>
		public AdministrationGroup[] GetGroupsForUser(int UserID)
		{
			List<AdministrationGroup> Groups = new List<AdministrationGroup>();

			// Get the data
			System.Data.DataTable dt = new System.Data.DataTable();
			this.EstablishConnection();
			try
			{
				System.Data.SqlClient.SqlDataAdapter Adapter = base.CreateDataAdapter("coreAdminGroupsGetForUser");
				Adapter.SelectCommand.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@userid", System.Data.SqlDbType.Int, 4, UserID));
				Adapter.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			// Translate it into an Array of AdministrationGroup objects
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				Groups.Add(new AdministrationGroup(dr));
			}

			// Return the array of Groups
			return Groups.ToArray();
		}


		/// <summary>
		/// Saves a group to the database. Creates a new entry if the PK_ID field is 0 or -1, otherwise it
		/// updates the existing entry. The PK_ID field is updated for new entries with the new ID.
		/// </summary>
		/// <param name="group">An AdministrationGroup reference</param>
		/// <returns>
		/// The primary key for the saved group
		/// </returns>
		public int Save(AdministrationGroup group)
		{
			this.EstablishConnection();
			System.Data.SqlClient.SqlCommand cmd = base.CreateSqlCommand("coreAdminGroupsSave");
            // This is an in/out parameter: it sends the current PK_ID and receives the key the
            // procedure writes back.
            System.Data.SqlClient.SqlParameter pkid = Selsania.Flux.Core.Data.SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, group.PK_ID);
			try
			{
				cmd.Parameters.Add(pkid);
                cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@groupname", System.Data.SqlDbType.NVarChar, 200, group.GroupName));
				cmd.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			// Only keys of 0 or less are replaced. For example, PK_ID -1 becomes the returned key,
			// while PK_ID 5 stays 5. The output value is still readable after the connection is
			// released.
			if (group.PK_ID <= 0) group.PK_ID = (int)pkid.Value;
			return group.PK_ID;
		}


		/// <summary>
		/// Deletes an AdministrationGroup identified by the passed GroupID
		/// </summary>
		/// <param name="GroupID">The PK_ID of the group to delete</param>
		public void DeleteByID(int GroupID)
		{
			this.EstablishConnection();
			try
			{
				System.Data.SqlClient.SqlCommand cmd = base.CreateSqlCommand("coreAdminGroupsDeleteByID");
                cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@groupid", System.Data.SqlDbType.Int, 4, GroupID));
				cmd.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
		}


		/// <summary>
		/// Sets the permission for the specified group ID. This function clears any existing
		/// permission set, then issues permission codes in the array
		/// </summary>
		/// <param name="GroupID">The PK_ID of the group to set permissions for</param>
		/// <param name="permissionCodes">A string array of permission codes</param>
		public void SetPermissions(int GroupID, string[] permissionCodes)
		{
			// The clear and every grant run between BeginTransaction and COMMIT. Any exception
			// leads to an attempted ROLLBACK, so there is no path that commits a clear without its
			// grants.
			try
			{
				EstablishConnection();
				BeginTransaction();

				// First, remove all existing permissions for the group
				System.Data.SqlClient.SqlCommand cmd = base.CreateSqlCommand("coreAdminGroupsClearPermissions");
                cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@groupid", System.Data.SqlDbType.Int, 4, GroupID));
				cmd.ExecuteNonQuery();

				// Now grant each of the new permissions
				foreach(string pcode in permissionCodes)
				{
					System.Data.SqlClient.SqlCommand cmd2 = base.CreateSqlCommand("coreAdminGroupsGrantPermission");
                    cmd2.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@groupid", System.Data.SqlDbType.Int, 4, GroupID));
                    cmd2.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@pcode", System.Data.SqlDbType.NVarChar, 200, pcode));
					cmd2.ExecuteNonQuery();
				}
				
				EndTransaction(Data.EndTransactionMode.COMMIT);
				// The connection is released only after the commit.
				ReleaseConnection();
			}
			catch (Exception ex)
			{
				// Errors during cleanup are swallowed, so the original exception is the one that
				// propagates.
				try { EndTransaction(Data.EndTransactionMode.ROLLBACK); }
				catch { }
				try { ReleaseConnection(); }
				catch { }
				throw ex;
			}
		}

	}
}
