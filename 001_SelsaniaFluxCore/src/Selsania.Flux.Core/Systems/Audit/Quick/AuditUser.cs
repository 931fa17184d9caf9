using Selsania.Flux.Core.Services.Security;

namespace Selsania.Flux.Core.Systems.Audit.Quick
{
	/// <summary>
	/// The signed-in administration user, as an audit user.
	/// </summary>
	public class AuditUser : BaseAuditUser
	{
		public AuditUser()
		{
			// Requires a signed-in user, because GetSession returns null for anonymous requests.
			AdministrationSecuritySession session = AdministrationSecurity.GetSession();
			this._UserID = session.PK_ID;
			this._UserName = session.RealName;
		}
	}
}
