/*
 * Holds one workflow task as a record of keys, flags, dates and text, filled either by hand or
 * from a data row. Each SQLUtility.DBNull call in the row constructor passes the same fallback as
 * the matching field initializer, so both paths share defaults. -1 marks an unset key, and a due
 * date far in the future marks a task with no deadline, which CalcDue shows as such. The parent
 * and exit-path properties build a new lookup object on each read and fetch by the stored key, so
 * nothing is cached here.
 */
using System;
using System.Data;


using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Workflow;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
	/// <summary>
	/// the task object
	/// </summary>
	public class Task
	{
		private int _PK_ID = -1;
		public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
		
		private string _HandlerCodeID = "";
		public string HandlerCodeID { get { return _HandlerCodeID; } set { _HandlerCodeID = value; } }
	
		private int _FK_DefinitionID = -1;
		public int FK_DefinitionID { get { return _FK_DefinitionID; } set { _FK_DefinitionID = value; } }
		
		private int _FK_ProcessID = -1;
		public int FK_ProcessID { get { return _FK_ProcessID; } set { _FK_ProcessID = value; } }
		
		private int _FK_TaskingID = -1;
		public int FK_TaskingID { get { return _FK_TaskingID; } set { _FK_TaskingID = value; } }

		private int _FK_ForOperatorID = -1;
		public int FK_ForOperatorID { get { return _FK_ForOperatorID; } set { _FK_ForOperatorID = value; } }
		
		private int _FK_ForOperatorGroupID = -1;
		public int FK_ForOperatorGroupID { get { return _FK_ForOperatorGroupID; } set { _FK_ForOperatorGroupID = value; } }
		
		private bool _ForSystem = false;
		public bool ForSystem { get { return _ForSystem; } set { _ForSystem = value; } }
		
		private DateTime _ForSystemExecDT = DateTime.Now;
		public DateTime ForSystemExecDT {  get { return _ForSystemExecDT; }  set { _ForSystemExecDT = value; } }
		
		private DateTime _StartDT = DateTime.Now;
		public DateTime StartDT { get { return _StartDT; } set { _StartDT = value; } }
		
		/// <summary>
		/// The 1000-year offset is the no-due-date marker; CalcDue treats anything more than 100
		/// years ahead as that marker, so the two offsets must stay apart.
		/// </summary>
		private  DateTime _DueDT = DateTime.Now.AddYears(1000);
		public DateTime DueDT { get { return _DueDT; } set { _DueDT = value; } }
		
		private string _TaskCaption = "";
		public string TaskCaption { get { return _TaskCaption; } set { _TaskCaption = value; } }
		
		private string _DataItemText = "";
		public string DataItemText { get { return _DataItemText; } set { _DataItemText = value; } }
		
		private int _FK_DataID = -1;
		public int FK_DataID { get { return _FK_DataID; } set { _FK_DataID = value; } }
		
		public string CalcDue
		{
			get
			{
				// The result is HTML font markup meant for writing straight into a page.
				string green = "<font color=green>{0}</font>";
				string red = "<font color=red>{0}</font>";
				
				string col = green;
				// Example: a due date 1000 years ahead shows green "No due date"; one an hour ago
				// shows red; one tomorrow shows green, both formatted dd-MM-yy HH:mm.
				if( DueDT > DateTime.Now.AddYears(100) )
					return string.Format( green, "No due date" );
				
				if( DueDT <= DateTime.Now ) col = red;
				return string.Format( col,  DueDT.ToString("dd-MM-yy HH:mm") );
			}
		}
		
		/// <summary>
		/// just a link to grab the parent process of the task
		/// </summary>
		public Process ParentProcess
		{
			get
			{
				// Every read repeats the lookup, so a caller using the parent more than once
				// should keep the returned object.
				return new Processes().GetProcessByID( FK_ProcessID );
			}
		}
		
		/// <summary>
		/// another link to grab the parent definition of the task
		/// </summary>
		public Definition ParentDefinition
		{
			get
			{
				return new Definitions().GetByID( FK_DefinitionID );
			}
		}
		
		/// <summary>
		/// just a link to grab the parent tasking of the task
		/// </summary>
		public Tasking ParentTasking
		{
			get
			{
				return new Taskings().GetTaskingByID( FK_TaskingID );
			}
		}
		
		/// <summary>
		/// Get any exit paths for this task
		/// </summary>
		public TaskExitPath[] ExitPaths
		{
			get
			{
				TaskExitPaths tep = new TaskExitPaths();
				// Exit paths are found by the tasking key, not the task key, so tasks that share a
				// tasking get the same paths.
				return tep.GetExitPathsForTaskingID( FK_TaskingID );
			}
		}
		
		public Task()
		{
		}
		
		public Task( DataRow InitFromRow )
		{
			// Columns are read by name, so the row must contain every column listed here, or the
			// DataRow indexer throws.
			_PK_ID = SQLUtility.DBNull( InitFromRow["PK_ID"], -1 );
			_HandlerCodeID = SQLUtility.DBNull( InitFromRow["HandlerCodeID"], "" );
			_FK_DefinitionID = SQLUtility.DBNull( InitFromRow["FK_DefinitionID"], -1 );
			_FK_ProcessID = SQLUtility.DBNull( InitFromRow["FK_ProcessID"], -1 );
			_FK_TaskingID = SQLUtility.DBNull( InitFromRow["FK_TaskingID"], -1 );
			_FK_ForOperatorID = SQLUtility.DBNull( InitFromRow["FK_ForOperatorID"], -1 );
			_FK_ForOperatorGroupID = SQLUtility.DBNull( InitFromRow["FK_ForOperatorGroupID"], -1 );
			_ForSystem = SQLUtility.DBNull( InitFromRow["ForSystem"], false );			
			_ForSystemExecDT = SQLUtility.DBNull( InitFromRow["ForSystemExecDT"], DateTime.Now );
			_TaskCaption = SQLUtility.DBNull( InitFromRow["TaskCaption"], "" );
			_DataItemText = SQLUtility.DBNull( InitFromRow["DataItemText"], "" );
			_FK_DataID = SQLUtility.DBNull( InitFromRow["FK_DataID"], -1 );
			_StartDT = SQLUtility.DBNull( InitFromRow["StartDT"], DateTime.Now );
			// The fallback is computed at construction time, just as the field initializer does.
			_DueDT = SQLUtility.DBNull( InitFromRow["DueDT"], DateTime.Now.AddYears(1000) );
		}
	}
}
