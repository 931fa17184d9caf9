using System;
using Selsania.Flux.Core.Services.Security;

namespace Selsania.Flux.Core.Systems.Registry
{
	/// <summary>
	/// Reads and writes the keys of one registry branch (e.g. "/Events/Logging"); the branch is created on the first write.
	/// CURRENT_USER branches live under "/Users/{user id}", so each administration user has his own settings.
	/// </summary>
	public class FluxRegistry
	{
		/// <summary>
		/// Stored as KeyType on each node. 0 marks a branch rather than a value.
		/// </summary>
		private const int BranchKeyType = 0;
		private const int StringKeyType = 1;
		private const int IntKeyType = 2;
		private const int BoolKeyType = 3;

		private string _Branch = "";

		public FluxRegistry(FluxRegistryRoot root, string branch)
		{
			_Branch = branch;
			// For a session PK_ID of 42 and branch "Prefs", this gives "/Users/42/Prefs". Requires
			// an administration session.
			if (root == FluxRegistryRoot.CURRENT_USER)
				_Branch = "/Users/" + AdministrationSecurity.GetSession().PK_ID + "/" + branch;
		}

		public string GetKey(string key, string defaultValue)
		{
			RegistryDataNode node = FindKey(key, false);
			if (node == null) return defaultValue;
			return node.ValueString;
		}

		public int GetKey(string key, int defaultValue)
		{
			int value;
			// The stored text is parsed whatever its KeyType. For example, "12" gives 12, while
			// "abc" or a missing key gives defaultValue.
			if (int.TryParse(GetKey(key, (string)null), out value)) return value;
			return defaultValue;
		}

		public bool GetKey(string key, bool defaultValue)
		{
			bool value;
			// bool.TryParse ignores case, so it reads back the "True"/"False" that SetKey writes.
			if (bool.TryParse(GetKey(key, (string)null), out value)) return value;
			return defaultValue;
		}

		public void SetKey(string key, string value)
		{
			Store(key, StringKeyType, value);
		}

		public void SetKey(string key, int value)
		{
			Store(key, IntKeyType, value.ToString());
		}

		public void SetKey(string key, bool value)
		{
			Store(key, BoolKeyType, value.ToString());
		}

		/// <summary>
		/// Overwrites both the type and the value of an existing key, creating any missing branches
		/// first.
		/// </summary>
		private void Store(string key, int keyType, string value)
		{
			RegistryDataNode node = FindKey(key, true);
			node.KeyType = keyType;
			node.ValueString = value;
			new RegistryDataManager().Save(node);
		}

		/// <summary>
		/// Walks the branch path down to the key; with create, missing branch nodes are saved and a missing key is returned as a new unsaved node.
		/// </summary>
		private RegistryDataNode FindKey(string key, bool create)
		{
			RegistryDataManager manager = new RegistryDataManager();
			int parentID = -1;
			RegistryDataNode[] level = manager.GetChildrenFor(parentID);
			// Empty segments are dropped, so "/A//B/" walks A then B, and no nameless branch is
			// created.
			foreach (string name in _Branch.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				RegistryDataNode branch = FindChild(level, name);
				if (branch == null)
				{
					if (!create) return null;
					branch = new RegistryDataNode();
					branch.FK_ParentID = parentID;
					branch.KeyName = name;
					branch.KeyType = BranchKeyType;
					// A newly saved branch has no children, so the next level starts empty without
					// a query. Its new PK_ID becomes the parent of the next name.
					manager.Save(branch);
					level = new RegistryDataNode[0];
				}
				else
					level = branch.Children;
				parentID = branch.PK_ID;
			}

			// With an empty branch the key is looked up among the top-level nodes (parent -1).
			RegistryDataNode node = FindChild(level, key);
			if (node == null && create)
			{
				node = new RegistryDataNode();
				node.FK_ParentID = parentID;
				node.KeyName = key;
			}
			return node;
		}

		private static RegistryDataNode FindChild(RegistryDataNode[] nodes, string name)
		{
			foreach (RegistryDataNode node in nodes)
				if (node.KeyName == name) return node;
			return null;
		}
	}
}
