namespace Selsania.Flux.Core.Systems.Workflow.Enums
{
	/// <summary>
	/// The kind of a process: a WAIT process does not run again while tasks are pending for the data.
	/// </summary>
	public enum WorkflowProcessType
	{
		PROCESS_NORMAL = 0,
		/// <summary>
		/// InvokeProcess returns early for this type while non-system tasks exist for the data ID.
		/// </summary>
		PROCESS_WAIT = 1
	}
}
