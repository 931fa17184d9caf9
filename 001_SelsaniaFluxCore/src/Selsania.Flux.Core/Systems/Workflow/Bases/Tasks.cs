using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
	/// <summary>
	/// Manages SQL functions that update, delete, retrieve and select Task objects.
	/// </summary>
	public class Tasks:BaseManager
	{
		/// <summary>
		/// Every method calls ReleaseConnection in finally, so a failing command does not keep the
		/// connection held.
		/// </summary>
		public Tasks():base()
		{
		}
		
		public Tasks(SqlConnection CurrentConnection):base(CurrentConnection)
		{}
		
		public Tasks(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction):base(CurrentConnection, CurrentTransaction)
		{}
		
		/// <summary>
		/// Retrieves a specific Task
		/// </summary>
		/// <returns>A Task (or null if no record found for given ID)</returns>
		public Task GetTasksByID(int ID) {
			DataTable dt = new DataTable();
			this.EstablishConnection();
			try
			{
				SqlDataAdapter da = base.CreateDataAdapter("coreWFTasksGetByID");
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
				da.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			if (dt == null) return null;
			// Returns null when no task has this ID.
			if (dt.Rows.Count < 1) return null;
			return new Task(dt.Rows[0]);
		}

		/// <summary>
		/// Empty array if none found
		/// </summary>
		/// <param name="HandlerCodeID"></param>
		/// <param name="DataID"></param>
		/// <returns></returns>
		public Task[] GetNonSystemTasksFor( string HandlerCodeID, int DataID )
		{
			// Tasks for one data item under one handler. Rows are taken as the procedure returns
			// them, with no filtering here.
			DataTable dt = new DataTable();
			this.EstablishConnection();
			try
			{
				SqlDataAdapter da = base.CreateDataAdapter("coreWFTasksGetNonSystemTasksFor");
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@HandlerCodeID", SqlDbType.NVarChar, 50, HandlerCodeID));
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@DataID", SqlDbType.Int, 4, DataID ));
				da.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			List<Task> list = new List<Task>();
			foreach( DataRow row in dt.Rows ) list.Add( new Task(row) );

			return list.ToArray();	// NOTE this will ALWAYS return an array, even if it's empty
		}

		/// <summary>
		/// Empty array if none found
		/// </summary>
		/// <returns></returns>
		public Task[] GetSystemTasksExpired()
		{
			DataTable dt = new DataTable();
			this.EstablishConnection();
			try
			{
				// Takes no parameters. Which tasks count as expired is decided entirely by the
				// procedure.
				SqlDataAdapter da = base.CreateDataAdapter("coreWFTasksGetSystemTasksExpired");
				da.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			List<Task> list = new List<Task>();
			foreach( DataRow row in dt.Rows ) list.Add( new Task(row) );

			return list.ToArray();	// NOTE this will ALWAYS return an array, even if it's empty
		}

		/// <summary>
		/// Returns all tasks for an operator - which match task handler's tasking list
		/// </summary>
		/// <param name="OperatorID"></param>
		/// <returns></returns>
		public Task[] GetOperatorTasks(int OperatorID, string CSVGroupListIDs)
		{
			// get the data for given id
			DataTable dt = new DataTable();
			this.EstablishConnection();
			try
			{
				SqlDataAdapter da = base.CreateDataAdapter("coreWFTasksGetOperatorTasks");
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@OperatorID", SqlDbType.Int, 4, OperatorID));
				// All group IDs travel as one comma-separated string of up to 500 characters.
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@GroupList", SqlDbType.NVarChar, 500, CSVGroupListIDs ));
				da.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			// filter out duplicates from the dataset
			List<Task> list = new List<Task>();
			// Keeps one task per (FK_TaskingID, FK_DataID) pair, because the procedure may return
			// the same pair more than once. The first row of a pair wins, e.g. rows (5,10),
			// (5,10), (5,11) leave two tasks.
			foreach( DataRow row in dt.Rows )
			{
				Task ts = new Task(row);
				bool found = false;
				// Each row scans the whole list built so far, so the cost grows with the square of
				// the row count.
				foreach( Task t in list )
				{
					if (t.FK_TaskingID == ts.FK_TaskingID && t.FK_DataID == ts.FK_DataID) 
					{
						found = true;
						break;
					}
				}
				if (!found) list.Add( new Task(row) );
			}

			return list.ToArray();	// NOTE this will ALWAYS return an array, even if it's empty
		}
		
		public bool TasksExistForDefinition( int DefinitionID )
		{
			DataTable dt = new DataTable();
			this.EstablishConnection();
			try
			{
				SqlDataAdapter da = base.CreateDataAdapter("coreWFTasksExistForDefinitionID");
				da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, DefinitionID));
				da.Fill(dt);
			}
			finally
			{
				this.ReleaseConnection();
			}

			if (dt == null) return false;
			if (dt.Rows.Count < 1) return false;

			// A null count reads as 0 and gives false. Any positive count gives true.
			int taskCount = SQLUtility.DBNull(dt.Rows[0]["TaskCount"], 0);
			if (taskCount > 0) return true;
			return false;
		}

		public int Save(Task t)
		{
			this.EstablishConnection();
			SqlCommand com = base.CreateSqlCommand("coreWFTasksSave");
			// A PK_ID of -1 inserts and receives the key through @id. An existing task is updated
			// and keeps its id.
			SqlParameter outPK = SQLUtility.ParameterInOut("@id", SqlDbType.Int, 4, t.PK_ID);
			try
			{
				com.Parameters.Add(outPK);
				com.Parameters.Add( SQLUtility.ParameterIn("@HandlerCodeID", SqlDbType.NVarChar, 50, t.HandlerCodeID ));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_DefinitionID", SqlDbType.Int, 4, t.FK_DefinitionID));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_ProcessID", SqlDbType.Int, 4, t.FK_ProcessID));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_TaskingID", SqlDbType.Int, 4, t.FK_TaskingID));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_ForOperatorID", SqlDbType.Int, 4, t.FK_ForOperatorID));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_ForOperatorGroupID", SqlDbType.Int, 4, t.FK_ForOperatorGroupID));
				com.Parameters.Add( SQLUtility.ParameterIn("@ForSystem", SqlDbType.Bit, 1, t.ForSystem));
				com.Parameters.Add( SQLUtility.ParameterIn("@ForSystemExecDT", SqlDbType.DateTime, 8, t.ForSystemExecDT));
				com.Parameters.Add( SQLUtility.ParameterIn("@StartDT", SqlDbType.DateTime, 8, t.StartDT));
				com.Parameters.Add( SQLUtility.ParameterIn("@DueDT", SqlDbType.DateTime, 8, t.DueDT));
				com.Parameters.Add( SQLUtility.ParameterIn("@TaskCaption", SqlDbType.NVarChar, 500, t.TaskCaption));
				com.Parameters.Add( SQLUtility.ParameterIn("@DataItemText", SqlDbType.NVarChar, 1000, t.DataItemText));
				com.Parameters.Add( SQLUtility.ParameterIn("@FK_DataID", SqlDbType.Int, 4, t.FK_DataID));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}

			if (t.PK_ID == -1) t.PK_ID = (int) outPK.Value;
			return t.PK_ID;
		}

		
		/// <summary>
		/// Deletes a specific record based upon a table's Primary Key
		/// </summary>
		/// <param name="ID">Primary Key id of the record being deleted</param>
		public bool DeleteByID( int ID )
		{
			// Returns true once the command completes. Errors surface as exceptions.
			this.EstablishConnection();
			try
			{
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByID");
				com.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}

		/// <summary>
		/// Deletes the records belonging to a tasking
		/// </summary>
		/// <param name="TaskingID">id of the tasking whose records are deleted</param>
		public bool DeleteByTaskingID( int TaskingID )
		{
			// Removes the tasks of the tasking for every data item. DeleteByTaskingAndDataID
			// narrows this to one item.
			this.EstablishConnection();
			try
			{
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByTskingID");
				com.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, TaskingID));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}

		/// <summary>
		/// Deletes the records belonging to a process
		/// </summary>
		/// <param name="ProcessID">id of the process whose records are deleted</param>
		public bool DeleteByProcessID( int ProcessID )
		{
			// Removes by process with no filter on tasking or data item.
			this.EstablishConnection();
			try
			{
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByProcessID");
				com.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ProcessID));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}

		/// <summary>
		/// Deletes the records belonging to a definition
		/// </summary>
		/// <param name="DefinitionID">id of the definition whose records are deleted</param>
		public bool DeleteByDefinitionID( int DefinitionID )
		{
			// Removes by definition, the widest of these deletes.
			this.EstablishConnection();
			try
			{
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByDefinitionID");
				com.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, DefinitionID));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}

		/// <summary>
		/// Deletes a specific record(s)
		/// </summary>
		/// <param name="HandlerCodeID"></param>
		/// <param name="DataID"></param>
		public bool DeleteByHandlerAndDataID( string HandlerCodeID, int DataID )
		{
			this.EstablishConnection();
			try
			{
				// Removes by handler and data item with no tasking filter, so every tasking's task
				// for that item goes.
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByHandlerAndDataID");
				com.Parameters.Add(SQLUtility.ParameterIn("@HandlerCodeID", SqlDbType.NVarChar, 50, HandlerCodeID));
				com.Parameters.Add(SQLUtility.ParameterIn("@DataID", SqlDbType.Int, 4, DataID ));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}

		/// <summary>
		/// Deletes the records belonging to a tasking and data item
		/// </summary>
		/// <param name="TaskingID"></param>
		/// <param name="DataID"></param>
		public bool DeleteByTaskingAndDataID( int TaskingID, int DataID )
		{
			this.EstablishConnection();
			try
			{
				// Narrowest delete: one tasking and one data item.
				SqlCommand com = base.CreateSqlCommand("coreWFTasksDeleteByTaskingAndDataID");
				com.Parameters.Add(SQLUtility.ParameterIn("@TaskingID", SqlDbType.Int, 4, TaskingID));
				com.Parameters.Add(SQLUtility.ParameterIn("@DataID", SqlDbType.Int, 4, DataID ));
				com.ExecuteNonQuery();
			}
			finally
			{
				this.ReleaseConnection();
			}
			return true;
		}
	}
}
