using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Security
{
	/// <summary>
	/// AdministrationGroup represents a single administration group from a DataRow
	/// </summary>
	public class AdministrationGroup
	{
		/// <summary>
		/// The primary key used to identify this group within the database
		/// </summary>
		public int PK_ID
		{
			get{ return _PK_ID; }
			set{ _PK_ID = value; }
		}

		/// <summary>
		/// The name of the group
		/// </summary>
		public string GroupName
		{
			get{ return _GroupName; }
			set{ _GroupName = value; }
		}

		private int _PK_ID = -1;
		private string _GroupName = "";

		public AdministrationGroup()
		{
		}

		/// <summary>
		/// Creates the object from a datarow object
		/// </summary>
		/// <param name="RowToLoad"></param>
		public AdministrationGroup(DataRow RowToLoad)
		{
			this._PK_ID = SQLUtility.DBNull(RowToLoad["PK_ID"], -1);
			this._GroupName = SQLUtility.DBNull(RowToLoad["GroupName"], "");
		}
	}
}
