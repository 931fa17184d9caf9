/*
 * A group's ID and name, with -1 and an empty name meaning unset, plus an untyped ArrayList to
 * hold such groups.
 */
using System.Collections;

namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	public class WorkflowTaskableGroup
	{
		private int _GroupID = -1;
		public int GroupID { get { return _GroupID; } set { _GroupID = value; } }

		private string _GroupName = "";
		public string GroupName { get { return _GroupName; } set { _GroupName = value; } }
	}

	public class WorkflowTaskableGroups : ArrayList
	{
		public WorkflowTaskableGroups() {}
	}
}
