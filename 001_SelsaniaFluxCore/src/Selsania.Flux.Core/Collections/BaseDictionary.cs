/*
 * Stores string values by string key in a Hashtable of DictionaryItem objects, each holding its
 * own key and value. The indexer reads a missing key as an empty string, and on assignment either
 * updates the existing item in place or adds a new one. ToArray copies the items out in the
 * Hashtable's enumeration order, which is not insertion order.
 */
using System.Collections;

namespace Selsania.Flux.Core.Collections
{
	public class BaseDictionary
	{

		public virtual string this[string Key]
		{
			get
			{
				DictionaryItem i = (DictionaryItem)DictionaryArray[Key];
				// A missing key reads the same as a stored empty value, so callers cannot tell the
				// two apart.
				if (i==null) return string.Empty;
				else return i.Val;
			}
			set
			{
				DictionaryItem i = (DictionaryItem)DictionaryArray[Key];
				if (i!=null)
				{
					i.Val = value;
				}
				else
				{
					DictionaryItem item = new DictionaryItem();
					item.Key = Key;
					item.Val = value;
					this.DictionaryArray[Key] = item;
				}
			}
		}

		public DictionaryItem[] ToArray()
		{
			// The array is sized from the key count, so it matches the number of entries
			// enumerated below.
			DictionaryItem[] arr = new DictionaryItem[this.DictionaryArray.Keys.Count];
			int idx = 0;
			foreach(DictionaryEntry entry in this.DictionaryArray)
			{
				arr[idx++] = (DictionaryItem)entry.Value;
			}
			return arr;
		}

		protected Hashtable DictionaryArray = new Hashtable();

		public class DictionaryItem
		{

			private string key = "";
			public string Key
			{ 
				get {return this.key;}
				set {this.key = value;}
			}
	
			
			private string val = "";
			public string Val
			{
				get {return this.val;}
				set {this.val = value;}
			}
		}
	}
}
