namespace Selsania.Flux.Core.Systems.Audit.Quick
{
	/// <summary>
	/// Shortcuts to raise system events for an audit user.
	/// </summary>
	public static class QuickAudit
	{
		public static void RaiseInformation(BaseAuditUser user, string eventClass, string eventApp, string messageFormat, params object[] args)
		{
			// Opens its own connection and logs with type Application. Raise still filters by
			// severity.
			SystemEvents events = new SystemEvents();
			events.Raise(EventSeverity.Information, user.UserID, eventClass, eventApp, messageFormat, args);
		}
	}
}
