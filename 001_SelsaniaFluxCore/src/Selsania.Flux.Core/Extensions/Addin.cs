using System;
using System.Collections;
using System.Xml;

using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Extensions
{
	/// <summary>
	/// One *.addin.config file: the add-in's header, and its extensions handed on to the addin tree.
	/// </summary>
	public class Addin
	{
		private bool _LoadExtensions = true;

		private Guid _GUID = Guid.Empty;
		public Guid GUID { get { return _GUID; } }

		private string _Version = "";
		public string Version { get { return _Version; } }

		private string _InstallUpdateScript = "";
		public string InstallUpdateScript { get { return _InstallUpdateScript; } }

		private string _Name = "";
		public string Name { get { return _Name; } }

		private string _Author = "";
		public string Author { get { return _Author; } }

		private string _Description = "";
		public string Description { get { return _Description; } }

		private string _Copyright = "";
		public string Copyright { get { return _Copyright; } }

		private bool _CheckUpdatesAtLogin = false;
		public bool CheckUpdatesAtLogin { get { return _CheckUpdatesAtLogin; } }

		private bool _IsCoreAddin = false;
		public bool IsCoreAddin { get { return _IsCoreAddin; } }

		/// <param name="loadExtensions">true to build the file's codons and add them to the addin tree on LoadFrom</param>
		public Addin(bool loadExtensions)
		{
			// false reads only the header attributes and builds no codons.
			_LoadExtensions = loadExtensions;
		}

		/// <summary>
		/// Reads an addin file: the attributes of its root element, then each &lt;Extension path="..."&gt; child.
		/// </summary>
		public void LoadFrom(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;

			Services.XML.XmlUtilityService xml = new Services.XML.XmlUtilityService();
			// Missing attributes keep the defaults: an empty GUID, empty strings and false flags.
			_GUID = xml.GetSafe(root, "GUID", Guid.Empty);
			_Version = xml.GetSafe(root, "Version", "");
			_InstallUpdateScript = xml.GetSafe(root, "InstallUpdateScript", "");
			_Name = xml.GetSafe(root, "Name", "");
			_Author = xml.GetSafe(root, "Author", "");
			_Description = xml.GetSafe(root, "Description", "");
			_Copyright = xml.GetSafe(root, "Copyright", "");
			_CheckUpdatesAtLogin = xml.GetSafe(root, "CheckUpdatesAtLogin", false);
			_IsCoreAddin = xml.GetSafe(root, "IsCoreAddin", false);

			// Tree here returns the tree that is being built, because CreateAddinTree assigns it
			// before loading and the lock can be re-entered by the same thread. An add-in whose
			// GUID is already loaded adds no extensions again; an empty GUID never counts as
			// loaded.
			if (!_LoadExtensions || (_GUID != Guid.Empty && AddinTree.Tree.GetAddin(_GUID) != null))
				return;

			ArrayList extensions = new ArrayList();
			foreach (XmlNode node in root.ChildNodes)
			{
				// Only direct <Extension> children are read. A missing path gives "", which is the
				// tree root.
				if (node is XmlElement && node.Name == "Extension")
					AddCodons(extensions, new Extension(xml.GetSafe(node, "path", "")), (XmlElement)node);
			}
			AddinTree.Tree.AddExtensions(extensions);
		}

		/// <summary>
		/// Creates a codon for each child tag; the tags nested inside a codon go to the path extension.Path/codon ID.
		/// </summary>
		private void AddCodons(ArrayList extensions, Extension extension, XmlElement parent)
		{
			// A parent extension is listed before the extensions nested inside it.
			extensions.Add(extension);
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement tag = node as XmlElement;
				if (tag == null)
					continue;

				ICodon codon = AddinTree.Tree.CreateCodon(tag);
				extension.CodonCollection.Add(codon);

				// Example: codon "save" under path "/toolbar" sends its child tags to
				// "/toolbar/save".
				if (tag.SelectSingleNode("*") != null)
					AddCodons(extensions, new Extension(extension.Path + "/" + codon.ID), tag);
			}
		}
	}
}
