namespace Selsania.Flux.Core.Systems.Workflow.Enums
{
	/// <summary>
	/// What a taskable (user routing) method is asked for: group IDs or user IDs.
	/// Groups/Users are the same values under the names the handlers use.
	/// </summary>
	public enum UserCallbackType
	{
		REQUEST_GROUPS = 0,
		REQUEST_USERS = 1,
		/// <summary>
		/// Aliases share the values, so Groups equals REQUEST_GROUPS and Users equals
		/// REQUEST_USERS.
		/// </summary>
		Groups = REQUEST_GROUPS,
		Users = REQUEST_USERS
	}
}
