namespace Selsania.Flux.Core.Systems.Audit
{
    /// <summary>
    /// Kind of a system event (stored as @tid / @typeid).
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Stored as this number. SearchEventType.Application mirrors it.
        /// </summary>
        Application = 0
    }
}
