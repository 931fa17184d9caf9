
/*
 * Audit identity preset to user ID -1 with the name "System user".
 */
namespace Selsania.Flux.Core.Systems.Audit.Quick
{
	public class SystemUser : BaseAuditUser
	{
		
		public SystemUser()
		{
			this._UserID = -1;
			this._UserName = "System user";
		}
	}
}
