/*
 * Holds one registry row with its ids, key name, type and string value, and moves through the tree
 * by looking up its children and parent on demand.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;
 
namespace Selsania.Flux.Core.Systems.Registry
{
	/// <summary>
	/// A Registry Data Blob.
	/// </summary>
	public class RegistryDataNode 
	{
		public int PK_ID
		{
			get
			{
				return _PK_ID;
			}
			set
			{
				_PK_ID = value;
			}
		}

		public int FK_ParentID
		{
			get
			{
				return _FK_ParentID;
			}
			set
			{
				_FK_ParentID = value;
			}
		}

		public string KeyName
		{
			get
			{
				return _KeyName;
			}
			set
			{
				_KeyName = value;
			}
		}

		public int KeyType
		{
			get
			{
				return _KeyType;
			}
			set
			{
				_KeyType = value;
			}
		}

		public string ValueString
		{
			get
			{
				return _ValueString;
			}
			set
			{
				_ValueString = value;
			}
		}

        public RegistryDataNode[] Children
        {
            get
            {
                // Nothing is cached: each read of Children or Parent creates a new
                // RegistryDataManager and repeats the lookup.
                var manager = new RegistryDataManager();
                return manager.GetChildrenFor(PK_ID);
            }
        }

        public RegistryDataNode Parent
        {
            get
            {
                var manager = new RegistryDataManager();
                return manager.GetByID(FK_ParentID);
            }
        }

		/// <summary>
		/// A new node starts with -1 ids, the same value the DataRow constructor uses when an id
		/// column holds no value.
		/// </summary>
		private int _PK_ID = -1;
		private int _FK_ParentID = -1;
		private string _KeyName = "";
		private int _KeyType = 0;
		private string _ValueString = "";
	
		public RegistryDataNode()
		{
		}

		public RegistryDataNode(DataRow r)
		{
			PK_ID = SQLUtility.DBNull(r["PK_ID"], -1);
			FK_ParentID = SQLUtility.DBNull(r["FK_ParentID"], -1);
			KeyName = SQLUtility.DBNull(r["KeyName"], "");
			// A KeyType column with no value becomes -1, whereas a node built with the
			// parameterless constructor starts at 0.
			KeyType = SQLUtility.DBNull(r["KeyType"], -1);
			ValueString = SQLUtility.DBNull(r["ValueString"], "");
		}
	}
}
