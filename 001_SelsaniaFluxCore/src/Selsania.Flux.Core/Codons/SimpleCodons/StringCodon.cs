/*
 * Codon whose built item is the string from its "value" XML attribute; owner and sub-items are
 * ignored, and the value defaults to the empty string.
 */
using System;
using System.Collections;
using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;


namespace Selsania.Flux.Core.Codons.SimpleCodons
{

	[XmlCodonName("String")]
	public class StringCodon : AbstractCodon
	{

        [XmlCodon("value")]
        string value = "";

		public override object BuildItem(object owner, ArrayList subItems)
		{
            return value;
		}

	}

}
