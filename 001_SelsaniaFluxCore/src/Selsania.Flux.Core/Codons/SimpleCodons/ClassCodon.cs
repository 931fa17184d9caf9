/*
 * Builds an item by resolving the codon's Class string through Type.GetType and calling that
 * type's public parameterless constructor; owner and subItems are ignored.
 */
using System;
using Selsania.Flux.Core.Extensions.Codons;
using Selsania.Flux.Core.Extensions;
using System.Collections;

namespace Selsania.Flux.Core.Codons.SimpleCodons
{
	[XmlCodonNameAttribute("Class")]
	public class ClassCodon : AbstractCodon
	{
		public override object BuildItem(Object owner, ArrayList subItems)
		{
			Type type = Type.GetType(Class);
			return type.GetConstructor(new Type[] {}).Invoke(new Object[] { });
		}
	}
}
