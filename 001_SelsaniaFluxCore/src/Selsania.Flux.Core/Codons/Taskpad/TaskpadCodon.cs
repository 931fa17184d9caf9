namespace Selsania.Flux.Core.Codons.Taskpad
{
	/// <summary>
	/// A codon for a taskpad item
	/// </summary>
	[Extensions.XmlCodonName("Taskpad")]
	public class TaskpadCodon : AbstractPermissionCodon
	{
		[Extensions.XmlCodon("title")]
		private string title = "";
		[Extensions.XmlCodon("ascx")]
		private string ascx = "";

		/// <summary>
		/// Builds an instance of a TaskpadControl
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="subItems"></param>
		/// <returns></returns>
		public override object BuildItem(object owner, System.Collections.ArrayList subItems)
		{
			// If the permission check fails, the caller gets null instead of a control.
			if (!CheckUser()) return null;
			// ID comes from the base codon. Title and ascx are passed through as read, and default
			// to "".
			return new global::Selsania.Flux.Core.Systems.UI.Taskpad.TaskpadControl(ID, title, ascx);
		}
	}
}
