/*
 * Holds an ordered list of string key/value entries that round-trip through XML. The constructor
 * reads each child of the root element into an entry, and Serialise writes the entries back under
 * a Config root.
 */
using System.Xml;
using System.Collections;

namespace Selsania.Flux.Core.Services.XML
{
	public class PropertyBag : ArrayList
	{
		public PropertyBag()
		{
		}

		public PropertyBag(string XmlData)
		{
			if (XmlData == "") return;
			
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(XmlData);
			}
			catch
			{
				// Empty or unparsable XML leaves the bag empty instead of throwing.
				return;
			}

			this.Clear();

			foreach(XmlNode node in doc.DocumentElement.ChildNodes)
			{
				Add(node.Name, node.InnerText); 
			}
		}

		public int Add(string Key, string Value)
		{
			PropertyBagEntry e = new PropertyBagEntry();
			e.Key = Key;
			e.Value = Value;
			return base.Add(e);
		}

		public string Get(string Key, string Default)
		{
			foreach( PropertyBagEntry e in this)
			{
				// Add accepts duplicate keys, so only the earliest match is ever returned.
				if (e.Key == Key)				
					return e.Value;
			}
			return Default;
		}

		public string Serialise()
		{
			XmlDocument doc = new XmlDocument();

			XmlNode root = doc.CreateElement("Config");
			doc.AppendChild(root);

			foreach(PropertyBagEntry e in this)
			{
				XmlNode n = doc.CreateElement(e.Key);
				n.InnerText = e.Value;
				root.AppendChild(n);
			}

			return doc.OuterXml;
		}
	}
}
