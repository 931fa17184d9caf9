using System;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
	/// <summary>
	/// A manager class for the Process Code Base
	/// </summary>
	public class Processes : Data.BaseManager
	{
		#region Constructors

		/// <summary>
		/// A new instance of the Processes class, all required DB Transactions handled internally
		/// </summary>
		public Processes()
		{

		}

		/// <summary>
		/// A new instance of the Processes class, using the supplied connection
		/// </summary>
		/// <param name="CurrentConnection">The SQL Connection to use</param>
		public Processes(System.Data.SqlClient.SqlConnection CurrentConnection)
			: base(CurrentConnection)
		{

		}

		/// <summary>
		/// A new instance of the Processes class, using the supplied connection and transaction
		/// </summary>
		/// <param name="CurrentConnection">The SQL Connection to use</param>
		/// <param name="CurrentTransaction">The SQL Transaction to use</param>
		public Processes(System.Data.SqlClient.SqlConnection CurrentConnection, System.Data.SqlClient.SqlTransaction CurrentTransaction)
			: base(CurrentConnection, CurrentTransaction)
		{

		}
		#endregion

		#region Fetch1

		/// <summary>
		/// Gets all the processes for a specific definition identified by the passed DefinitionID
		/// </summary>
		/// <param name="DefinitionID">The FK_DefinitionID to search for</param>
		/// <returns>An array of type Process, which will be empty if no processes were found</returns>
		public Process[] GetProcessByDefinitionID(int DefinitionID)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			this.EstablishConnection();
			try
			{
				// The connection is released in finally even if Fill throws. Rows are turned into
				// Process objects only after release.
				System.Data.SqlClient.SqlDataAdapter Adapter = base.CreateDataAdapter("coreWFProcessGetByDefinitionID");
				Adapter.SelectCommand.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, DefinitionID));
				Adapter.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			List<Process> lst = new List<Process>();
			foreach (System.Data.DataRow dr in dt.Rows)
			{
				lst.Add(new Process(dr));
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Gets the "Start" Process object for a definition. The "Start" Process object
		/// is the first process returned for the definition.
		/// </summary>
		/// <param name="DefinitionID">The PK_ID of the definition to search</param>
		/// <returns>The first Process object, or NULL if the definition has no processes</returns>
		public Process GetStartProcessForDefinitionID(int DefinitionID)
		{
			Process[] procs = GetProcessByDefinitionID(DefinitionID);
			// "First" depends on the row order that coreWFProcessGetByDefinitionID returns;
			// nothing here sorts the rows. A definition with no processes gives null.
			if (procs.Length > 0) return procs[0];
			return null;
		}

		#endregion

		#region Fetch2

		/// <summary>
		/// Gets a process identified by the supplied current ID
		/// </summary>
		/// <param name="ID">The PK_ID to look for</param>
		/// <returns>A Process object or NULL if nothing was found</returns>
		public Process GetProcessByID(int ID)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			this.EstablishConnection();
			try
			{
				System.Data.SqlClient.SqlDataAdapter Adapter = base.CreateDataAdapter("coreWFProcessGetByID");
				Adapter.SelectCommand.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
				Adapter.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			if (dt == null) return null;
			// Only the first row is used if more than one comes back.
			if (dt.Rows.Count < 1) return null;
			return new Process(dt.Rows[0]);
		}

		#endregion

		#region Save
		/// <summary>
		/// Saves a process to the database. Creates a new entry if the PK_ID field is 0 or -1, otherwise it
		/// updates the existing entry. The PK_ID field is updated for new entries with the new ID.
		/// </summary>
		/// <param name="process">A Process object reference</param>
		/// <returns>The primary key for the saved process</returns>
		public int Save(Process process)
		{
			this.EstablishConnection();
			System.Data.SqlClient.SqlCommand cmd = base.CreateSqlCommand("coreWFProcessSave");
			// This is an in/out parameter: it sends the current PK_ID and receives the key the
			// procedure writes back.
			System.Data.SqlClient.SqlParameter pkid = Selsania.Flux.Core.Data.SQLUtility.ParameterInOut("@id", System.Data.SqlDbType.Int, 4, process.PK_ID);
			try
			{
				cmd.Parameters.Add(pkid);
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@FK_DefinitionID", System.Data.SqlDbType.Int, 4, process.FK_DefinitionID));
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@ProcessName", System.Data.SqlDbType.NVarChar, 500, process.ProcessName));
				// ProcessType is stored by its numeric value, so renumbering the enum changes the
				// meaning of saved rows.
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@ProcessType", System.Data.SqlDbType.Int, 4, (int)process.ProcessType));
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@DataCanView", System.Data.SqlDbType.Bit, 1, process.DataCanView));
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@DataCanEdit", System.Data.SqlDbType.Bit, 1, process.DataCanEdit));
				cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@Rank", System.Data.SqlDbType.Int, 4, process.Rank));
				cmd.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			// Only keys of 0 or less take the returned value. A positive PK_ID is kept as it was.
			if (process.PK_ID <= 0) process.PK_ID = (int)pkid.Value;
			return process.PK_ID;
		}
        #endregion

        #region Delete

        /// <summary>
        /// Deletes a process identified by the passed ID
        /// </summary>
        /// <param name="ID">The PK_ID of the Process to delete</param>
        /// <returns>True on success</returns>
        public bool DeleteByID(int ID)
        {
            this.EstablishConnection();
            try
            {
                System.Data.SqlClient.SqlCommand cmd = base.CreateSqlCommand("coreWFProcessDeleteByID");
                cmd.Parameters.Add(Selsania.Flux.Core.Data.SQLUtility.ParameterIn("@id", System.Data.SqlDbType.Int, 4, ID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.ReleaseConnection();
            }
            // This always returns true. A failed delete surfaces as an exception from
            // ExecuteNonQuery, never as false.
            return true;
        }
        #endregion
	}
}
