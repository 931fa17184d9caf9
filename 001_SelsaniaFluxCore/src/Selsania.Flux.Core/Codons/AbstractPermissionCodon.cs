using Selsania.Flux.Core.Services.Security;

namespace Selsania.Flux.Core.Codons
{
	/// <summary>
	/// A codon that only builds its item for an administrator holding its permission (none = everyone).
	/// </summary>
	public abstract class AbstractPermissionCodon : Extensions.Codons.AbstractCodon
	{
		[Extensions.XmlCodon("permission")]
		private string permission = "";

		protected bool CheckUser()
		{
			return AdministrationSecurity.UserHasPermission(permission);
		}
	}
}
