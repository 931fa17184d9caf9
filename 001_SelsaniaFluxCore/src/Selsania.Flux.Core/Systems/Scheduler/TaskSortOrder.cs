namespace Selsania.Flux.Core.Systems.Scheduler
{
    /// <summary>
    /// Column a task list is sorted by (sent as @OrderBy).
    /// </summary>
    public enum TaskSortOrder
    {
        /// <summary>
        /// Sent to the procedure as ints, so the numbers must not change.
        /// </summary>
        TaskName = 0,
        ExecuteNext = 1
    }
}
