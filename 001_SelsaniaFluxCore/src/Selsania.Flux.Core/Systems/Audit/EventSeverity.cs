namespace Selsania.Flux.Core.Systems.Audit
{
    /// <summary>
    /// Severity of a system event, in rising order (searches filter by a minimum severity).
    /// </summary>
    public enum EventSeverity
    {
        /// <summary>
        /// The numbers give the order used by minimum-severity filtering, so they must keep rising.
        /// </summary>
        Trace = 0,
        Information = 1,
        Important = 2,
        Critical = 3,
        Error = 4
    }
}
