/*
 * Keeps one process-wide tree of addins and their codons, built lazily on the first read of Tree.
 * Building scans four web folders in a fixed order for *.addin.config files and keeps the first
 * addin seen for each GUID. It then starts file watchers on those folders; any watched change
 * calls ReleaseTree, which drops the tree and disposes its watchers so the next Tree read rebuilds
 * it. Branches are keyed by slash-separated path segments, and each node holds child nodes in a
 * Hashtable plus at most one codon. CreateCodon gets a codon from the codon factory, then fills
 * its attribute-marked fields from the XML element.
 */
using System;
using System.Web;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

using System.Xml;

using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Extensions
{
	public class AddinTree
	{
		/// <summary>
		/// Singleton instance; null means not built yet or released. It is only read or replaced
		/// while _AddinTreeLock is held.
		/// </summary>
		private static AddinTree _AddinTreeObject = null;
		private static readonly object _AddinTreeLock = new object();

		/// <summary>
		/// The lock is held through the whole build, so a thread reading Tree while another thread
		/// builds it waits and then gets the finished tree. C# locks are reentrant, so the build's
		/// failure path can call ReleaseTree on the same thread without deadlocking.
		/// </summary>
		public static AddinTree Tree
		{
			get
			{
				// one thread builds the tree; the others wait for it to be loaded
				lock (_AddinTreeLock)
				{
					if (AddinTree._AddinTreeObject == null)
						AddinTree.CreateAddinTree();

					return _AddinTreeObject;
				}
			}
		}

		/// <summary>
		/// Detaches the current tree under the lock, then disposes its four watchers outside the
		/// lock. Watchers whose folder did not exist were never created, so they are null and
		/// skipped. It is called from watcher events on other threads as well as from a failed
		/// build.
		/// </summary>
		public static void ReleaseTree()
		{
			AddinTree oldTree;
			lock (_AddinTreeLock)
			{
				oldTree = AddinTree._AddinTreeObject;
				AddinTree._AddinTreeObject = null;
			}

			// the released tree's watchers stop, the next tree creates its own
			if (oldTree != null)
				foreach (FileSystemWatcher watcher in new FileSystemWatcher[] { oldTree._AddinWatcherCore, oldTree._AddinWatcherCoreExtensions, oldTree._AddinWatcherExtensions, oldTree._AddinWatcherLocal })
					if (watcher != null) watcher.Dispose();
		}

		private static void CreateAddinTree()
		{
			try
			{
				// The instance is published before LoadTree runs. Other threads cannot see the
				// half-built tree because the caller holds the lock, and on failure ReleaseTree
				// resets it to null before the exception is rethrown.
				AddinTree._AddinTreeObject = new AddinTree();
				AddinTree._AddinTreeObject.LoadTree();
			}
			catch (Exception ex)
			{
				AddinTree.ReleaseTree();
				throw ex;
			}
		}


		/// <summary>
		/// Resolves XML tag names to codon types; LoadTree calls ImportNamespaces on it before any
		/// addin is loaded.
		/// </summary>
		private CodonFactory codonFactory = new CodonFactory();
		/// <summary>
		/// Addins in load order, at most one per GUID.
		/// </summary>
		private ArrayList loadedAddins = new ArrayList();
		/// <summary>
		/// Unnamed root of the path tree; lookups, ClearPath and the branches added by
		/// AddExtensions all start here.
		/// </summary>
		private AddinTreeNode root = new AddinTreeNode();

		private AddinTree() { }

		public ArrayList Addins
		{
			get { return this.loadedAddins; }
		}

		/// <summary>
		/// Keeps only addins with a non-empty GUID, version and install/update script; an addin
		/// missing any of the three is left out. A new list is built on every read.
		/// </summary>
		public ArrayList UpdatableAddins
		{
			get
			{
				ArrayList al = new ArrayList();

				foreach(Flux.Core.Extensions.Addin a in this.Addins)
				{
					if (a.GUID != Guid.Empty && a.Version != "" && a.InstallUpdateScript != "")
						al.Add(a);
				}

				return al;
			}
		}

		#region Addin Loader and Tree Structure Generator

		/// <summary>
		/// The folder order sets precedence: an addin in ~/admin/Settings/ wins over one with the
		/// same GUID found later in ~/Settings/.
		/// </summary>
		private void LoadTree()
		{
			this.codonFactory.ImportNamespaces();
			this.LoadAddinsFrom("~/admin/Settings/");
			this.LoadAddinsFrom("~/admin/extensions/");
			this.LoadAddinsFrom("~/extensions/");
			this.LoadAddinsFrom("~/Settings/");

			//Create and enable addin watchers
			CreateAndEnableAddinWatcher();
		}
		
		/// <summary>
		/// Scans the folder and its subfolders for *.addin.config files and loads each one. An
		/// addin whose GUID is already listed is discarded after loading, so when two files share a
		/// GUID only the first one scanned is kept. Addins with Guid.Empty also match each other,
		/// so only the first of them is kept.
		/// </summary>
		private void LoadAddinsFrom(string WebPathDirectory)
		{
			Flux.Core.Services.FileSystem.FileScanService fs = new Flux.Core.Services.FileSystem.FileScanService();
			StringCollection sc = fs.SearchFilesInWebPath(WebPathDirectory, "*.addin.config", true);
			foreach(string s in sc)
			{
				Addin addin = new Addin(true);
				addin.LoadFrom(s);
				//we don't try and load an addin twice, or an addin with the same guid twice
				if (!this.AddinLoaded(addin.GUID))
					this.loadedAddins.Add(addin);
			}
		}

		/// <summary>
		/// Linear search by GUID over the loaded list.
		/// </summary>
		private bool AddinLoaded(Guid addinID)
		{
			foreach(Flux.Core.Extensions.Addin a in this.loadedAddins)
			{
				if (a.GUID == addinID) return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a new branch in the addin tree, and returns the node at its end. If a path already exists, returns the node
		/// at the end of the existing path.
		/// </summary>
		/// <param name="path">The path to create</param>
		/// <returns>The tree node at the end of the path</returns>
		public AddinTreeNode CreatePath(AddinTreeNode localroot, string path)
		{
			// A null or empty path names localroot itself, and nothing is created.
			if (path == null || path.Length == 0)
				return localroot;

			string[] pathparts = path.Split('/');
			AddinTreeNode curnode = localroot;

			// Empty segments are skipped, so "a//b/" and "/a/b" both lead to the node a→b. Any
			// node missing on the way is created, and a missing Hashtable key reads as null.
			for (int n = 0; n < pathparts.Length; n++)
			{
				if (pathparts[n] != "")
				{
					AddinTreeNode nextnode = (AddinTreeNode)curnode.Children[pathparts[n]];
					if (nextnode == null)
					{
						nextnode = new AddinTreeNode();
						curnode.Children[pathparts[n]] = nextnode;
					}
					curnode = nextnode;
				}
			}
			return curnode;
		}
		
		/// <summary>
		/// Deletes all child paths and codons attached underneath the supplied path.
		/// </summary>
		/// <param name="path">The base path to delete branches out of</param>
		public void ClearPath(string path)
		{
			// An empty path returns at once, so the root is never cleared.
			if (path == null || path.Length == 0)
				return;

			string[] pathparts = path.Split('/');
			AddinTreeNode curnode = this.root;
			AddinTreeNode lastnode = null;

			// Walks down to the target while remembering its parent; if any segment is missing
			// there is nothing to clear, and the method returns.
			for (int n = 0; n < pathparts.Length; n++)
			{
				if (pathparts[n] != "")
				{
					AddinTreeNode nextnode = (AddinTreeNode)curnode.Children[pathparts[n]];
					if (nextnode == null)
						return;
					lastnode = curnode;
					curnode = nextnode;
				}
			}

			// Empties the target's subtree first, then unlinks the target from its parent using
			// the last split segment as the key; for "a/b" that clears b's children and removes
			// key "b" from a.
			if (curnode != null)
				curnode.Children.Clear();

			if (lastnode != null)
				lastnode.Children.Remove(pathparts[pathparts.Length - 1]);
		}
		
		/// <summary>
		/// Adds a bunch of extensions to the AddinTree structure
		/// </summary>
		/// <param name="extensions">An ArrayList of Extension objects</param>
		public void AddExtensions(ArrayList extensions)
		{
			foreach(Extension extension in extensions)
			{
				// Each extension's Path becomes a branch from the root, and each codon hangs below
				// it at its ID, which is itself split on slashes. A second codon with the same ID
				// under the same path replaces the first in that node.
				AddinTreeNode pathnode = this.CreatePath(this.root, extension.Path);
				foreach (Codons.ICodon codon in extension.CodonCollection)
				{
					AddinTreeNode codonnode = CreatePath(pathnode, codon.ID);
					codonnode.Codon = codon;
				}
			}
		}

		#endregion
		
		#region Codon code

		/// <summary>
		/// Creates a codon from an xml tag like: <tag attribute="myvalue" />
		/// </summary>
		/// <param name="xmltag">A valid xmltag</param>
		/// <returns>An codon-interface object</returns>
		public ICodon CreateCodon(XmlElement xmltag)
		{
			ICodon codon = this.codonFactory.CreateCodon(xmltag);
			// The factory chooses the codon type for the tag; its fields are then filled from the
			// tag's attributes, which throws if a required attribute is missing.
			this.InitialiseCodonFromXML(codon, xmltag);
			return codon;
		}

		/// <summary>
		/// Fills fields marked with XmlCodonAttribute or XmlCodonArrayAttribute from the tag
		/// attributes they name. A null from GetSafe counts as absent: a required attribute then
		/// throws, and an optional one leaves the field's default.
		/// </summary>
		private void InitialiseCodonFromXML(object codonObject, XmlElement xmltag)
		{
			Flux.Core.Services.XML.XmlUtilityService xml = new Flux.Core.Services.XML.XmlUtilityService();
			Type type = codonObject.GetType();
			
			// basetype is object for all codons
			while (type != typeof(object))
			{
				// GetFields with NonPublic and Instance does not return private fields declared in
				// base classes, so the loop climbs the hierarchy and asks each type for its own
				// fields until it reaches object.
				FieldInfo[] infoArray = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

				foreach (FieldInfo info in infoArray)
				{
					// Scalar values are converted to the field's type and enums are parsed by
					// member name, so an unknown enum name or a string that cannot convert throws
					// here.
					XmlCodonAttribute xmlOptionalAttribute = (XmlCodonAttribute)Attribute.GetCustomAttribute(info, typeof(XmlCodonAttribute));

					if (xmlOptionalAttribute != null)
					{
						//1. get the node
						string attribute = xml.GetSafe(xmltag, xmlOptionalAttribute.Name, null);

						//2. check if it is required
						if (attribute == null && xmlOptionalAttribute.IsRequired)
							throw new Exception(String.Format("{0} is required for the node {1}", xmlOptionalAttribute.Name, xmltag.Name));

						//3. load the codon attribute with the node value
						if (attribute != null)
						{
							// handle enums
							if (info.FieldType.IsSubclassOf(typeof(Enum)))
								info.SetValue(codonObject, Convert.ChangeType(Enum.Parse(info.FieldType, attribute), info.FieldType));
							else
								info.SetValue(codonObject, Convert.ChangeType(attribute, info.FieldType));
						}
					}

					//same deal again with the XmlCodonArrayAttribute
					XmlCodonArrayAttribute xmlArrayAttribute = (XmlCodonArrayAttribute)Attribute.GetCustomAttribute(info, typeof(XmlCodonArrayAttribute));

					if (xmlArrayAttribute != null)
					{
						string attribute = xml.GetSafe(xmltag, xmlArrayAttribute.Name, null);

						if (attribute == null && xmlArrayAttribute.IsRequired)
							throw new Exception(String.Format("{0} is required for the node {1}", xmlArrayAttribute.Name, xmltag.Name));

						if (attribute != null)
						{
							// Comma-separated values become a string array without trimming: "a,
							// b" gives "a" and " b". The field has to accept a string[].
							string[] attributes = attribute.Split(new char[] { ',' });
							info.SetValue(codonObject, attributes);
						}
					}
				} // next field
				
				// Move up to the base type so its private fields are visited next.
				type = type.BaseType;
			} // end while
		}
		
		#endregion

		#region Addin File Watcher Code
		
		/// <summary>
		/// Creates the addin file watcher and registers events.
		/// </summary>
		private void CreateAndEnableAddinWatcher()
		{
			// Maps the same four folders LoadTree scans through HttpContext.Current, so the tree
			// has to be built while a web request is being handled.
			string AddinBasePathCore = HttpContext.Current.Server.MapPath("~/admin/Settings/");
			string AddinBasePathCoreExtensions = HttpContext.Current.Server.MapPath("~/admin/extensions/");
			string AddinBasePathExtensions = HttpContext.Current.Server.MapPath("~/extensions/");
			string AddinBasePathLocal = HttpContext.Current.Server.MapPath("~/Settings/");

            // A watcher is created only for a folder that exists; the others stay null. Each
            // watches *.addin.config files in all subfolders, and any change, creation, deletion
            // or rename drops the tree. Events are switched on only after all four have been set
            // up.
            if (Directory.Exists(AddinBasePathCore))
            {
                this._AddinWatcherCore = new FileSystemWatcher(AddinBasePathCore, "*.addin.config");
                this._AddinWatcherCore.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                this._AddinWatcherCore.IncludeSubdirectories = true;

                //3. Register event handlers
                this._AddinWatcherCore.Changed += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCore.Created += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCore.Deleted += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCore.Renamed += new RenamedEventHandler(AddinSetDirtyRename);

            }
            if (Directory.Exists(AddinBasePathCoreExtensions))
            {
                this._AddinWatcherCoreExtensions = new FileSystemWatcher(AddinBasePathCoreExtensions, "*.addin.config");
                this._AddinWatcherCoreExtensions.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                this._AddinWatcherCoreExtensions.IncludeSubdirectories = true;

                //3. Register event handlers
                this._AddinWatcherCoreExtensions.Changed += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCoreExtensions.Created += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCoreExtensions.Deleted += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherCoreExtensions.Renamed += new RenamedEventHandler(AddinSetDirtyRename);
            }
            if (Directory.Exists(AddinBasePathExtensions))
            {
                this._AddinWatcherExtensions = new FileSystemWatcher(AddinBasePathExtensions, "*.addin.config");
                this._AddinWatcherExtensions.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                this._AddinWatcherExtensions.IncludeSubdirectories = true;

                //3. Register event handlers
                this._AddinWatcherExtensions.Changed += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherExtensions.Created += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherExtensions.Deleted += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherExtensions.Renamed += new RenamedEventHandler(AddinSetDirtyRename);
            }
            if (Directory.Exists(AddinBasePathLocal))
            {
                this._AddinWatcherLocal = new FileSystemWatcher(AddinBasePathLocal, "*.addin.config");
                this._AddinWatcherLocal.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                this._AddinWatcherLocal.IncludeSubdirectories = true;

                //3. Register event handlers
                this._AddinWatcherLocal.Changed += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherLocal.Created += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherLocal.Deleted += new FileSystemEventHandler(AddinSetDirty);
                this._AddinWatcherLocal.Renamed += new RenamedEventHandler(AddinSetDirtyRename);
            }
            

			//Fire up watchers
			if (this._AddinWatcherCore!=null)this._AddinWatcherCore.EnableRaisingEvents = true;
			if (this._AddinWatcherCoreExtensions != null)this._AddinWatcherCoreExtensions.EnableRaisingEvents = true;
			if (this._AddinWatcherExtensions != null) this._AddinWatcherExtensions.EnableRaisingEvents = true;
			if (this._AddinWatcherLocal != null)this._AddinWatcherLocal.EnableRaisingEvents = true;
		}

		#region Addin Object Member Variables
		/// <summary>
		/// This variable is used to create and monitor the FileSystemWatcher object.
		/// </summary>
		private FileSystemWatcher _AddinWatcherCore = null;
		/// <summary>
		/// One watcher per scanned folder, null when that folder did not exist. ReleaseTree
		/// disposes all of the released tree's watchers.
		/// </summary>
		private FileSystemWatcher _AddinWatcherCoreExtensions = null;
		private FileSystemWatcher _AddinWatcherExtensions = null;
		private FileSystemWatcher _AddinWatcherLocal = null;

		#endregion

		#region Addin Object Event Handler(s)

		/// <summary>
		/// Releases the addin tree so that it is rebuilt on next access.
		/// </summary>
		private void AddinSetDirty(object sender, FileSystemEventArgs e)
		{
			// Events arrive on watcher threads. This only clears the singleton and disposes the
			// watchers; the rebuild happens lazily on the next Tree read.
			AddinTree.ReleaseTree();
		}

        private void AddinSetDirtyRename(object sender, RenamedEventArgs e)
        {
            AddinTree.ReleaseTree();
        }

		#endregion //End Addin Object Event Handler(s)

		#endregion //End Addin File Watcher Code
		
		#region Addin Tree Lookup and Dump Functions

		/// <summary>
		/// Walks from the root the same way CreatePath does, skipping empty segments, but throws at
		/// the first missing node instead of creating it. A null or empty path returns the root.
		/// </summary>
		public AddinTreeNode GetTreeNode(string path)
		{
			if (path == null || path.Length == 0)
				return this.root;

			string[] pathparts = path.Split('/');
			AddinTreeNode curnode = this.root;

			for (int n = 0; n < pathparts.Length; n++)
			{
				if (pathparts[n] != "")
				{
					AddinTreeNode nextnode = (AddinTreeNode)curnode.Children[pathparts[n]];
					if (nextnode == null)
						throw new Exception("Path " + path + " not found in the addin tree");
					curnode = nextnode;
				}
			}

			return curnode;
		}

		/// <summary>
		/// Returns null for a missing path, and also turns any other exception from the lookup into
		/// null.
		/// </summary>
		public AddinTreeNode GetTreeNodeNoThrow(string path)
		{
			try
			{
				return GetTreeNode(path);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// First loaded addin with this GUID, or null.
		/// </summary>
		public Addin GetAddin(Guid addinGuid)
		{
			foreach (Addin addin in this.loadedAddins)
			{
				if (addin.GUID == addinGuid)
					return addin;
			}
			return null;
		}

		/// <summary>
		/// Lists the loaded addins, the registered codon builders as key::tag::class, and the path
		/// tree, each under a starred header line.
		/// </summary>
		public StringCollection GetTreeDump()
		{
			StringCollection sc = new StringCollection();
			sc.Add("*********** ADDINS *****************");
			foreach (Addin a in this.Addins)
				sc.Add(String.Format("ADDIN: {0} {1} (guid:{2} author:{3} description;{4} copy:{5} updateatlogin:{6} iscore:{7} script:{8}", a.Name, a.Version, a.GUID, a.Author, a.Description, a.Copyright, a.CheckUpdatesAtLogin, a.IsCoreAddin, a.InstallUpdateScript));

			sc.Add("*********** CODONS *****************");
			foreach (string key in this.codonFactory.codonHashtable.Keys)
			{
				CodonBuilder cbuilder = (CodonBuilder) this.codonFactory.codonHashtable[key];
				sc.Add(key + "::" + cbuilder.TagName + "::" + cbuilder.ClassName);
			}

			sc.Add("*********** ADDIN TREE *************");
			this.DumpTree(ref sc, this.root.Children, 0);
			return sc;
		}

		/// <summary>
		/// Recursive depth-first print. Each level adds five &amp;nbsp; entities of indent, so a
		/// depth-2 node gets ten, for display in HTML. Nodes without a codon are marked (PATH), and
		/// siblings come in Hashtable order, unsorted.
		/// </summary>
		private void DumpTree(ref StringCollection c, Hashtable children, int Depth)
		{
			foreach (string key in children.Keys)
			{
				AddinTreeNode child = (AddinTreeNode)children[key];
				string prefix = "";
				for (int n = 0; n < Depth; n++)
					prefix += "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
				prefix += key;
				if (child.Codon == null)
					prefix += " (PATH)";
				else
					prefix += string.Format(" (CODON {0} {1}) ", child.Codon.ID, child.Codon.Class);
				c.Add(prefix);
				this.DumpTree(ref c, child.Children, Depth + 1);
			}
		}

		#endregion
	}
}
