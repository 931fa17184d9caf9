using System.Collections;

namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// A list of WorkflowUIMethodInfo.
	/// </summary>
	public class WorkflowUIMethodInfos : ArrayList
	{
		public WorkflowUIMethodInfos() {}
	}
}
