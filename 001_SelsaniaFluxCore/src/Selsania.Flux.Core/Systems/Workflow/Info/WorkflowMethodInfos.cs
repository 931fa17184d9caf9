using System.Collections;

namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// A list of WorkflowMethodInfo.
	/// </summary>
	public class WorkflowMethodInfos : ArrayList
	{
		public WorkflowMethodInfos() {}
	}
}
