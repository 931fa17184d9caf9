/*
 * Turns a WorkflowHandler element into a Handler object: the name and class attributes fill the
 * two fields, and BuildItem copies them with the codon's ID, ignoring owner and sub-items.
 */
using System.Collections;

using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Systems.Workflow.Codons
{
	/// <summary>
	/// Creates a WorkflowHandler object 
	/// </summary>
	[XmlCodonName("WorkflowHandler")]
	public class WorkflowHandlerCodon:AbstractCodon
	{
		[XmlCodon("name")]
		string name = "";
		[XmlCodon("class")]
		string _class = "";

		public override object BuildItem(object owner, ArrayList subItems)
		{
			Bases.Handler hand = new Selsania.Flux.Core.Systems.Workflow.Bases.Handler();
			hand.ID = this.ID;
			hand.Name = name;
			hand.Class = _class;

			return hand;
		}
	}
}
