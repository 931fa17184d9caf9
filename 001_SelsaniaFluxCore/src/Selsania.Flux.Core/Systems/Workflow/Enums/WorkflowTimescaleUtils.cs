/*
 * Turns a WorkflowTimescale into the word shown after an amount, written to read for one or many.
 */
namespace Selsania.Flux.Core.Systems.Workflow.Enums
{
	/// <summary>
	/// Display helpers for WorkflowTimescale.
	/// </summary>
	public static class WorkflowTimescaleUtils
	{
		public static string GetTimescaleName(WorkflowTimescale unit)
		{
			switch (unit)
			{
				case WorkflowTimescale.MINUTE:
					return "minute(s)";
				case WorkflowTimescale.HOUR:
					return "hour(s)";
				case WorkflowTimescale.DAY:
					return "day(s)";
				case WorkflowTimescale.MONTH:
					return "month(s)";
				case WorkflowTimescale.YEAR:
					return "year(s)";
			}
			// A value outside the five named units, such as (WorkflowTimescale)7, falls through to
			// ToString and shows as its number, "7".
			return unit.ToString();
		}
	}
}
