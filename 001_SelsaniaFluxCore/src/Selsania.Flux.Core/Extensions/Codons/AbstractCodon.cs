using System.Collections;

namespace Selsania.Flux.Core.Extensions.Codons
{
	/// <summary>
	/// Base class of every codon; the id and class attributes of its tag are filled in by AddinTree.
	/// </summary>
	public abstract class AbstractCodon : ICodon
	{
		[XmlCodon("id", IsRequired = true)]
		private string _ID = "";

		[XmlCodon("class")]
		private string _Class = "";

		public string ID
		{
			get { return _ID; }
		}

		public string Class
		{
			get { return _Class; }
		}

		public abstract object BuildItem(object owner, ArrayList subItems);
	}
}
