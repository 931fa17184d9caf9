using System;
using System.Collections;

using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Extensions
{
	/// <summary>
	/// A node of the addin tree: its child nodes by name and the codon attached to it, if any.
	/// </summary>
	public class AddinTreeNode
	{
		/// <summary>
		/// Keyed by path segment or codon ID; a node can hold a codon and children at the same
		/// time.
		/// </summary>
		private Hashtable _Children = new Hashtable();
		public Hashtable Children
		{
			get { return _Children; }
		}

		private ICodon _Codon = null;
		public ICodon Codon
		{
			get { return _Codon; }
			set { _Codon = value; }
		}

		public AddinTreeNode() { }

		/// <summary>
		/// Builds the items of all child codons, in the order of their IDs. Codons that build null are left out.
		/// </summary>
		public ArrayList BuildChildItems(object owner)
		{
			ArrayList items = new ArrayList();
			ArrayList keys = new ArrayList(this._Children.Keys);
			// The ordinal sort fixes the item order by ID, e.g. "10" comes before "9" and "B"
			// before "a".
			keys.Sort(StringComparer.Ordinal);

			foreach (string key in keys)
			{
				AddinTreeNode child = (AddinTreeNode)this._Children[key];
				// A path-only child is skipped together with everything below it.
				if (child.Codon == null)
					continue;

				// The children's items are built first and passed to the codon as subItems.
				object item = child.Codon.BuildItem(owner, child.BuildChildItems(owner));
				if (item != null)
					items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Builds the item of the child codon with the given ID.
		/// </summary>
		public object BuildChildItem(string childItemID, object owner)
		{
			// childItemID is a single key, not a slash path.
			AddinTreeNode child = (AddinTreeNode)this._Children[childItemID];
			if (child == null || child.Codon == null)
				throw new Exception("Codon " + childItemID + " not found in the addin tree");

			return child.Codon.BuildItem(owner, child.BuildChildItems(owner));
		}
	}
}
