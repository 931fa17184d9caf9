/*
 * Builds a Systems.Asset AssetFilter from the codon's text and mask fields, which are marked with
 * XmlCodon attributes and default to empty strings.
 */
using System.Collections;

using Selsania.Flux.Core.Systems.Asset;
using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Codons.Asset
{
	[XmlCodonName("AssetFilter")]
	public class AssetFilter : AbstractCodon
    {		
		[XmlCodon("text")]
		private string text = "";

		[XmlCodon("mask")]
		private string mask = "";

		public override object BuildItem(object owner, ArrayList subItems)
		{
			// The owner and subItems arguments are ignored; each call returns a new filter.
			return new Selsania.Flux.Core.Systems.Asset.AssetFilter(text, mask);
		}
	}
}
