/*
 * Holds one domain mapping: its ID, the domain name, and the IDs of a homepage and a root page,
 * loaded from a DataRow. DBNull columns fall back to -1 or an empty string. The page properties
 * run a fresh lookup on every read: the _Current ones through ContentManager.AdxGetByID and the
 * _Live ones through ContentQuery.GetByID. HomePath and RootPath use only the _Current objects.
 */
using System;
using System.Data;

using Selsania.Flux.Core.Data;
	
namespace Selsania.Flux.Core.Systems.CMS.Mappings
{

	public class DomainMapping
	{
		
		#region PROPERTIES

		private int _PK_ID = -1;
		public int PK_ID
		{
			get { return _PK_ID; }
			set { _PK_ID = value; }
		}

		private string _Domain = "";
		public string Domain
		{
			get { return _Domain; }
			set { _Domain = value; }
		}

		private int _FK_Homepage = -1;
		public int FK_Homepage
		{
			get { return _FK_Homepage; }
			set { _FK_Homepage = value; }
		}

		private int _FK_Rootpage = -1;
		public int FK_Rootpage
		{
			get { return _FK_Rootpage; }
			set { _FK_Rootpage = value; }
		}

		public ContentObject Homepage_Current
		{
			get
			{
				ContentManager mgr = new ContentManager();
				return mgr.AdxGetByID(this.FK_Homepage);
			}
		}

		public ContentObject Homepage_Live
		{
			get
			{
				return ContentQuery.GetByID(this.FK_Homepage);
			}
		}

		public ContentObject Rootpage_Current
		{
			get
			{
				ContentManager mgr = new ContentManager();
				return mgr.AdxGetByID(this.FK_Rootpage);
			}
		}

		public ContentObject Rootpage_Live
		{
			get
			{
				return ContentQuery.GetByID(this.FK_Rootpage);
			}
		}


		public string HomePath
		{
			get
			{
				ContentObject obj = this.Homepage_Current;
				if (obj == null) return "Not set";
				// NodePath and NodeName are joined with no separator added.
				return obj.NodePath + obj.NodeName;
			}
		}

		public string RootPath
		{
			get
			{
				ContentObject obj = this.Rootpage_Current;
				if (obj == null) return "Not set";
				return obj.NodePath + obj.NodeName;
			}
		}

		#endregion
		
		public DomainMapping() {}

		public DomainMapping(DataRow LoadRow)
		{
			// The row must contain all four columns, because a missing column throws; a DBNull
			// value in one of them gives the default instead.
			this._PK_ID = SQLUtility.DBNull(LoadRow["PK_ID"], -1);
			this._Domain = SQLUtility.DBNull(LoadRow["Domain"], "");
			this._FK_Homepage = SQLUtility.DBNull(LoadRow["FK_Homepage"], -1);
			this._FK_Rootpage = SQLUtility.DBNull(LoadRow["FK_Rootpage"], -1);
		}

	}
}
