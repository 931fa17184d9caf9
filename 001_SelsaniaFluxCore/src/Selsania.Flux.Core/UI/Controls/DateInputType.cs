namespace Selsania.Flux.Core.UI.Controls
{
	/// <summary>
	/// What a DateInput collects: a date, or a date with a time.
	/// </summary>
	public enum DateInputType
	{
		/// <summary>
		/// NORMAL collects a date only. WITHTIME adds a time and is the only value that switches
		/// the calendar mode.
		/// </summary>
		NORMAL,
		WITHTIME
	}
}
