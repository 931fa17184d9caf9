using System;
using System.Data;

using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Security
{
	/// <summary>
	/// AdministrationUser represents a single administration user from a DataRow
	/// </summary>
	public class AdministrationUser
	{
		#region PublicMethods / Properties
		
		/// <summary>
		/// The primary key used to identify this user within the database
		/// </summary>
		public int PK_ID
		{
			// -1 marks a user not yet saved. AdministrationUsers.Save replaces it with the key the
			// database returns. SetPassword and DeleteByID refuse it.
			get{ return _PK_ID; }
			set{ _PK_ID = value; }
		}

		/// <summary>
		/// The email address of the administration user
		/// </summary>
		public string EMailAddress
		{
			get{ return _EmailAddress; }
			set{ _EmailAddress = value; }
		}

		/// <summary>
		/// The network login name for the user
		/// </summary>
		public string NT_Username
		{
			get{ return _NT_Username; }
			set{ _NT_Username = value; }
		}
		
		/// <summary>
		/// The real name of the administration user
		/// </summary>
		public string RealName
		{
			get{ return _RealName; }
			set{ _RealName = value; }
		}		

		/// <summary>
		/// Determines whether the user is a super user
		/// Super users can CAN do anything from any page, 
		/// a super user is normally a developer or system administrator
		/// </summary>
		public bool IsSuperUser
		{
			get{ return _IsSuperUser; }
			set{ _IsSuperUser = value; }
		}

		/// <summary>
		/// Administration Groups belonging to the user
		/// </summary>
		public AdministrationGroup[] Groups
		{
			get
			{
				// Not cached: every read runs a new AdministrationGroups lookup for the current
				// PK_ID, so reading it in a loop repeats the query.
				return new AdministrationGroups().GetGroupsForUser( this.PK_ID );
			}
		}

		#endregion
		#region NonPublic attributes

		private int _PK_ID = -1;
		private string _EmailAddress = "";
		private string _NT_Username = "";
		private string _RealName = "";
		private bool _IsSuperUser = false;
		
		#endregion
		
		public AdministrationUser()
		{ 
		}

		/// <summary>
		/// Creates the object from a datarow object
		/// </summary>
		/// <param name="RowToLoad"></param>
		public AdministrationUser(DataRow RowToLoad)
		{
			// The fallback values here match the field initialisers, so an empty column gives the
			// same value as a new AdministrationUser.
			this._PK_ID = SQLUtility.DBNull(RowToLoad["PK_ID"], -1);
			this._EmailAddress = SQLUtility.DBNull(RowToLoad["EmailAddress"],"");
			this._NT_Username = SQLUtility.DBNull(RowToLoad["NT_Username"], "");
			this._RealName = SQLUtility.DBNull(RowToLoad["RealName"], "");
			this._IsSuperUser = SQLUtility.DBNull(RowToLoad["IsSuperUser"], false);
		}
	}
}
