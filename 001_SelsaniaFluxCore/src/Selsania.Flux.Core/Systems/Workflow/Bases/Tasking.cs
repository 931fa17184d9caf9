/*
 * Represents one task of a workflow process loaded from a data row, and turns its settings into
 * display text: who the task is for, when it starts, and its deadline. Related records are fetched
 * on every access: ParentProcess looks up the process by FK_ProcessID, and ExitPaths looks up exit
 * paths by PK_ID. CalcFor goes through the parent process and its definition to build a
 * WorkflowEngine, which resolves operator IDs, group IDs and a method name to display names.
 * System tasks are shown as run by the system, timed by SystemExitAt, with no deadline.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Core.Systems.Workflow.Info;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
	public class Tasking
	{
		//members
		private Int32 _PK_ID = -1;
		private Int32 _FK_ProcessID = -1;
		private String _TaskCaption = "";
		private String _CSV_OperatorID = "";
		private String _CSV_GroupID = "";
		private String _GetUserMethod = "";
		private Boolean _SystemTask = false;
		private Int32 _SystemExitAt = 0;
		private WorkflowTimescale _SystemExitAtUnit = WorkflowTimescale.MINUTE;
		private Int32 _ActivateTaskAt = 0;
		private WorkflowTimescale _ActivateTaskAtUnit = WorkflowTimescale.MINUTE;
		private Int32 _DeadlineTaskAt = 0;
		private WorkflowTimescale _DeadlineTaskAtUnit = WorkflowTimescale.MINUTE;

		//properties
		public Int32 PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
		public Int32 FK_ProcessID { get { return _FK_ProcessID; } set { _FK_ProcessID = value; } }
		public String TaskCaption { get { return _TaskCaption; } set { _TaskCaption = value; } }
		public String CSV_OperatorID { get { return _CSV_OperatorID; } set { _CSV_OperatorID = value; } }
		public String CSV_GroupID { get { return _CSV_GroupID; } set { _CSV_GroupID = value; } }
		public String GetUserMethod { get { return _GetUserMethod; } set { _GetUserMethod = value; } }
		public Boolean SystemTask { get { return _SystemTask; } set { _SystemTask = value; } }
		public Int32 SystemExitAt { get { return _SystemExitAt; } set { _SystemExitAt = value; } }
		public WorkflowTimescale SystemExitAtUnit { get { return _SystemExitAtUnit; } set { _SystemExitAtUnit = value; } }
		public Int32 ActivateTaskAt { get { return _ActivateTaskAt; } set { _ActivateTaskAt = value; } }
		public WorkflowTimescale ActivateTaskAtUnit { get { return _ActivateTaskAtUnit; } set { _ActivateTaskAtUnit = value; } }
		public Int32 DeadlineTaskAt { get { return _DeadlineTaskAt; } set { _DeadlineTaskAt = value; } }
		public WorkflowTimescale DeadlineTaskAtUnit { get { return _DeadlineTaskAtUnit; } set { _DeadlineTaskAtUnit = value; } }

		//methods
		public Tasking() { }
		/// <summary>
		/// Time values and their unit columns fall back to -1 here, unlike the 0 and MINUTE
		/// defaults of a new instance; each unit is cast from its integer to WorkflowTimescale.
		/// </summary>
		public Tasking(DataRow InitFromRow)
		{
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_FK_ProcessID = SQLUtility.DBNull(InitFromRow["FK_ProcessID"], -1);
			_TaskCaption = SQLUtility.DBNull(InitFromRow["TaskCaption"], "");
			_CSV_OperatorID = SQLUtility.DBNull(InitFromRow["CSV_OperatorID"], "");
			_CSV_GroupID = SQLUtility.DBNull(InitFromRow["CSV_GroupID"], ""); 
			_GetUserMethod = SQLUtility.DBNull(InitFromRow["GetUserMethod"], "");
			_SystemTask = SQLUtility.DBNull(InitFromRow["SystemTask"], false);
			_SystemExitAt = SQLUtility.DBNull(InitFromRow["SystemExitAt"], -1);
            _SystemExitAtUnit = (WorkflowTimescale)SQLUtility.DBNull(InitFromRow["SystemExitAtUnit"], -1);
			_ActivateTaskAt = SQLUtility.DBNull(InitFromRow["ActivateTaskAt"], -1);
            _ActivateTaskAtUnit = (WorkflowTimescale)SQLUtility.DBNull(InitFromRow["ActivateTaskAtUnit"], -1);
			_DeadlineTaskAt = SQLUtility.DBNull(InitFromRow["DeadlineTaskAt"], -1);
            _DeadlineTaskAtUnit = (WorkflowTimescale)SQLUtility.DBNull(InitFromRow["DeadlineTaskAtUnit"], -1); 
		}

		/// <summary>
		/// Names are appended operators first, then groups, then the method, joined by ", ". If
		/// nothing resolves, the result is "No-one". The engine is built only when at least one of
		/// the three sources is set.
		/// </summary>
		public String CalcFor
		{
			get
			{
				if (this.SystemTask)
					return "System";

				String retval = "";

				if ((this.CSV_GroupID != "") || (this.CSV_OperatorID != "") || (this.GetUserMethod != ""))
				{
					// most complex bit, function name says it all
					WorkflowEngine engine = new WorkflowEngine(this.ParentProcess.ParentDefinition.HandlerCodeID);

					GetOperatorNames(ref retval, engine);
					GetGroupNames(ref retval, engine);
					GetMethodName(ref retval, engine);

				}

				// everything has failed, so is displayed to no-one
				if (retval == "")
					return "No-one";
				else
					return retval;
			}
		}

		/// <summary>
		/// Each comma-separated entry is parsed, and an entry that fails to parse is skipped; a
		/// literal -1 is skipped too, since -1 is the failure marker. For "3,x,7" ids 3 and 7 are
		/// looked up, and only operators the engine returns are appended.
		/// </summary>
		private void GetOperatorNames(ref String target, WorkflowEngine engine)
		{
			// operators
			if (this.CSV_OperatorID == "")
				return;

			String[] operatorids = this.CSV_OperatorID.Split(new char[] { ',' });

			foreach (String operatorid in operatorids)
			{
				Int32 id = -1;

				try
				{
					id = Int32.Parse(operatorid);
				}
				catch
				{
					id = -1;
				}

				if (id != -1)
				{
					//get the operator from the db
					WorkflowTaskableOperator o = engine.GetTaskableOperator(id);
					
					if (o != null)
					{
						if (target != "")
							target += ", ";

						target += o.OperatorName;
					}
				}
			}
		}

		/// <summary>
		/// Works like GetOperatorNames but for group IDs, appending the name of each group the
		/// engine finds.
		/// </summary>
		private void GetGroupNames(ref String target, WorkflowEngine engine)
		{
			// groups
			if (this.CSV_GroupID == "")
				return;

			String[] groupids = this.CSV_GroupID.Split(new char[] { ',' });

			foreach (String groupid in groupids)
			{
				Int32 id = -1;

				try
				{
					id = Int32.Parse(groupid);
				}
				catch
				{
					id = -1;
				}

				if (id != -1)
				{
					//get the group from the db
					WorkflowTaskableGroup o = engine.GetTaskableGroup(id);
					
					if (o != null)
					{
						if (target != "")
							target += ", ";

						target += o.GroupName;
					}
				}
			}
		}

		/// <summary>
		/// Looks up the single method named in GetUserMethod and appends its friendly name when it
		/// is found.
		/// </summary>
		private void GetMethodName(ref String target, WorkflowEngine engine)
		{
			// method
			if (this.GetUserMethod == "")
				return;

			WorkflowTaskableMethodInfo method = engine.GetWorkflowTaskableMethodInfo(this.GetUserMethod);

			if (method != null)
			{
				if (target != "")
					target += ", ";

				target += method.FriendlyName;
			}
		}

		/// <summary>
		/// Formats a value and its unit: 5 with a HOUR unit gives 5 followed by the name
		/// GetTimescaleName returns for HOUR. System tasks use the exit time; other tasks use the
		/// activation time.
		/// </summary>
		public String CalcStart
		{
			get 
			{
				if (this.SystemTask)
					return String.Format("{0} {1}", this.SystemExitAt, WorkflowTimescaleUtils.GetTimescaleName(this.SystemExitAtUnit));
				else
					return String.Format("{0} {1}", this.ActivateTaskAt, WorkflowTimescaleUtils.GetTimescaleName(this.ActivateTaskAtUnit));
			}
		}

		public String CalcDeadline
		{
			get 
			{
				if (this.SystemTask)
					return "No deadline";

				// A deadline in minutes of 100 or more counts as none: 100 MINUTE gives "No
				// deadline", while 99 MINUTE gives 99 and the unit name.
				if ((this.DeadlineTaskAtUnit == WorkflowTimescale.MINUTE) && (this.DeadlineTaskAt >= 100))
					return "No deadline";

				return String.Format("{0} {1}", this.DeadlineTaskAt, WorkflowTimescaleUtils.GetTimescaleName(this.DeadlineTaskAtUnit));
			}
		}

		/// <summary>
		/// Each read runs a new lookup, so repeated reads each query again.
		/// </summary>
		public Process ParentProcess
		{
			get { return (new Processes()).GetProcessByID(this.FK_ProcessID); }
		}

		public TaskExitPath[] ExitPaths
		{
			get { return (new TaskExitPaths()).GetExitPathsForTaskingID(this.PK_ID); }
		}

		/// <summary>
		/// Needs a saved tasking because the new exit path references PK_ID. It saves one path
		/// captioned "System Exit Path" with an empty task method and empty allowed groups.
		/// </summary>
		public void CreateSystemExitPath()
		{
			if (this.PK_ID == -1)
				throw new Exception("Cannot create a system exit path on an unsaved tasking");

			//create the task exit path for system tasks only
			TaskExitPaths tep = new TaskExitPaths();
			TaskExitPath syspath = new TaskExitPath();

			syspath.FK_TaskingID = this.PK_ID;
			syspath.Caption = "System Exit Path";
			syspath.uiTaskMethod = "";
			syspath.CSV_AllowedGroups = "";
			tep.Save(syspath);
		}
	} //class
}
