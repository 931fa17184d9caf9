/*
 * Holds one permission string granted to an admin group, read from a data row by its PK_ID,
 * FK_Group and Permission columns. -1 and an empty string are the defaults, and the row
 * constructor also passes them as fallbacks to SQLUtility.DBNull.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;
namespace Selsania.Flux.Core.Systems.Security
{
	public class AdminGroupPermission
	{
		//Members
		private Int32 _PK_ID = -1;
		private Int32 _FK_Group = -1;
		private String _Permission = "";

		//Properties
		public Int32 PK_ID {get { return _PK_ID;}set { _PK_ID = value;}}
		public Int32 FK_Group{get { return _FK_Group;}set { _FK_Group = value;}}
		public String Permission{get { return _Permission;}set { _Permission = value;}}

		public AdminGroupPermission() { }

		//Constructor
		public AdminGroupPermission(DataRow LoadFromRow)
		{
			_PK_ID = SQLUtility.DBNull(LoadFromRow["PK_ID"],-1);
			_FK_Group = SQLUtility.DBNull(LoadFromRow["FK_Group"],-1);
			_Permission= SQLUtility.DBNull(LoadFromRow["Permission"],"");
		}
	}
}
