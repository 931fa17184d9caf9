namespace Selsania.Flux.Core.Data {
	/// <summary>
	/// The direction of a sort, sent to the stored procedures as (int) @SortDirection
	/// </summary>
	public enum DataSortDirection {
		/// <summary>
		/// These numbers are what the stored procedures receive, so they must not change.
		/// </summary>
		ASCENDING = 0,
		DESCENDING = 1
	}
}
