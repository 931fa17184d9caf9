/*
 * Reads, saves and deletes scheduler task records through stored procedures, turning each result
 * row into a Task. Each method that reaches the database opens the connection with the inherited
 * EstablishConnection and hands it back with ReleaseConnection in a finally block. The
 * constructors that take an existing connection or transaction let these calls join a larger unit
 * of work. Single lookups that find nothing return null, and list queries that find nothing return
 * an empty array.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Registry;

namespace Selsania.Flux.Core.Systems.Scheduler
{
    public class Tasks : BaseManager
    {
        public Tasks()
            : base()
        { }

        public Tasks(SqlConnection CurrentConnection)
            : base(CurrentConnection)
        { }

        public Tasks(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction)
            : base(CurrentConnection, CurrentTransaction)
        { }

        /// <summary>
        /// Sorts by task name in ascending order, through the two overloads below.
        /// </summary>
        public Task[] GetAllTasks()
        {
            return GetAllTasks(TaskSortOrder.TaskName);
        }

        public Task[] GetAllTasks(TaskSortOrder order)
        {
            return GetAllTasks(order, DataSortDirection.ASCENDING);
        }

        /// <summary>
        /// Both sort choices reach the procedure as the integer values of their enum members, so
        /// renumbering either enum changes what the database is asked for.
        /// </summary>
        public Task[] GetAllTasks(TaskSortOrder order, DataSortDirection direction)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreSchedulerGetAll");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@OrderBy", SqlDbType.Int, 4, (int)order));
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@SortDirection", SqlDbType.Int, 4, (int)direction));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            // Rows are turned into Task objects only after the connection is released. This works
            // because the filled DataTable is detached from the connection.
            List<Task> tasks = new List<Task>();
            
            foreach (DataRow dr in ResultSet.Rows)
                tasks.Add(new Task(dr));           

            return tasks.ToArray();
            
        }

        /// <summary>
        /// The coreSchedulerGetAllDue procedure alone decides which tasks are due. No parameter,
        /// such as the current time, is passed to it.
        /// </summary>
        public Task[] GetDueTasks()
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreSchedulerGetAllDue");
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            List<Task> tasks = new List<Task>();

            foreach (DataRow dr in ResultSet.Rows)
                tasks.Add(new Task(dr));

            return tasks.ToArray();

        }

        public Task GetTaskByID(int ID)
        {
            DataTable ResultSet = new DataTable();

            EstablishConnection();
            try
            {
                SqlDataAdapter DataCommand = CreateDataAdapter("coreSchedulerGetByID");
                DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@PK_ID", SqlDbType.Int, 4, ID));
                DataCommand.Fill(ResultSet);
            }
            finally
            {
                ReleaseConnection();
            }

            if (ResultSet == null)
                return null;

            // An ID with no matching row gives null. If several rows come back, only the first is
            // used.
            if (ResultSet.Rows.Count < 1)
                return null;

            return new Task(ResultSet.Rows[0]);
        }

        public int Save(Task task)
        {
            EstablishConnection();
            SqlCommand DataCommand = CreateSqlCommand("coreSchedulerSave");
            SqlParameter idParam = SQLUtility.ParameterInOut("@PK_ID", SqlDbType.Int, 4, task.PK_ID);
            try
            {
                DataCommand.Parameters.Add(idParam);
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@TaskName", SqlDbType.NVarChar, 500, task.TaskName));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@ExecuteNext", SqlDbType.DateTime, 8, task.ExecuteNext));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@Finished", SqlDbType.Bit, 1, task.Finished));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@Frequency", SqlDbType.Int, 4, (int)task.Frequency));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@Interval", SqlDbType.Int, 4, task.Interval));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@TimesRemaining", SqlDbType.Int, 4, task.TimesRemaining));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@Execute", SqlDbType.NVarChar, 500, task.Execute));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@TaskExpires", SqlDbType.Bit, 1, task.TaskExpires));
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@ExpireTask", SqlDbType.DateTime, 8, task.ExpireTask));
                DataCommand.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

            // This is read only after ExecuteNonQuery, because output parameter values are filled
            // in only when the command has run.
            if (task.PK_ID == -1)
                task.PK_ID = (int)idParam.Value;

            return task.PK_ID;
        }

        /// <summary>
        /// For -1, the unsaved marker, this returns false without touching the database. Any other
        /// id returns true even if no row matched, because the affected-row count is not checked.
        /// </summary>
        public bool DeleteByID(int PK_ID)
        {
            if (PK_ID == -1)
                return false;

            EstablishConnection();
            try
            {
                SqlCommand DataCommand = CreateSqlCommand("coreSchedulerDeleteByID");
                DataCommand.Parameters.Add(SQLUtility.ParameterIn("@PK_ID", SqlDbType.Int, 4, PK_ID));
                DataCommand.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

            return true;
        }
    }
}
