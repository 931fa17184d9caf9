namespace Selsania.Flux.Core.Systems.Workflow.Enums
{
	/// <summary>
	/// The unit of a tasking's start, deadline or system exit delay.
	/// </summary>
	public enum WorkflowTimescale
	{
		/// <summary>
		/// GetNowPlusTimescale maps each unit to the matching DateTime Add call.
		/// </summary>
		MINUTE = 0,
		HOUR = 1,
		DAY = 2,
		MONTH = 3,
		YEAR = 4
	}
}
