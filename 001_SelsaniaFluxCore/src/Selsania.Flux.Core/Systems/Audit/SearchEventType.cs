namespace Selsania.Flux.Core.Systems.Audit
{
    /// <summary>
    /// Event type filter of an event search: All or one EventType.
    /// </summary>
    public enum SearchEventType
    {
        /// <summary>
        /// -1 lies outside EventType's values, so it can stand for every type. Application takes
        /// its value from EventType so the two stay in step.
        /// </summary>
        All = -1,
        Application = EventType.Application
    }
}
