namespace Selsania.Flux.Core.Systems.Scheduler
{
    /// <summary>
    /// Unit of a scheduled task's Interval (ONCE: the task runs a single time).
    /// </summary>
    public enum TaskFrequency
    {
        /// <summary>
        /// Stored as ints in the Frequency column, so the numbers must not change.
        /// </summary>
        ONCE = 0,
        MINUTES = 1,
        HOURS = 2,
        DAYS = 3,
        WEEKS = 4,
        MONTHS = 5
    }
}
