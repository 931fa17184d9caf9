using System.Collections;

namespace Selsania.Flux.Core.Extensions.Codons
{
	/// <summary>
	/// A codon: one xml tag of an addin file, attached to the addin tree, that builds an item on request.
	/// </summary>
	public interface ICodon
	{
		string ID { get; }

		string Class { get; }

		object BuildItem(object owner, ArrayList subItems);
	}
}
