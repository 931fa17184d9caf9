namespace Selsania.Flux.Core.Services.Security
{
    /// <summary>
	/// A Security Session object. An instance of this class is created for every logged in Administration User
	/// </summary>
	public class AdministrationSecuritySession
	{
        /// <summary>
		/// Gets or sets the AdministrationUser.PK_ID for this record
		/// </summary>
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

		/// <summary>
		/// Gets or sets the unique GUID identifier for this session
		/// </summary>
		public string Identity
		{
			get
			{
                return _Identity;
			}
			set
			{
                _Identity = value;
			}
		}

		/// <summary>
		/// Gets or sets the users email address
		/// </summary>
		public string Email
		{
			get
			{
                return _Email;
			}
			set
			{
                _Email = value;
			}
		}

		/// <summary>
		/// Gets or sets the users NT Username field
		/// </summary>
		public string NT_Username
		{
			get
			{
                return _NT_Username;
			}
			set
			{
                _NT_Username = value;
			}
		}

		/// <summary>
		/// Gets or sets this users real name
		/// </summary>
		public string RealName
		{
			get
			{
                return _RealName;
			}
			set
			{
                _RealName = value;
			}
		}

		/// <summary>
		/// Gets or sets whether this user is a super user
		/// </summary>
		public bool IsSuperUser
		{
			get
			{
                return _IsSuperUser;
			}
			set
			{
                _IsSuperUser = value;
			}
		}

        /// <summary>
		/// Gets or Sets the Security group(s) for this user
		/// </summary>
		public Systems.Security.AdministrationGroup[] Groups
		{
			get
			{
                return _Groups;
			}
			set
			{
                _Groups = value;
			}
		}

		/// <summary>
		/// Gets the Group array for this user as an CSV formatted string
		/// </summary>
		public string GroupsCSV
		{
			get
			{
				string csv = "";
				// Groups starts as null, so it must be assigned before this property is read.
				foreach (Systems.Security.AdministrationGroup ag in Groups)
				{
					if (csv != "") csv += ",";
					// Groups with PK_ID 3 and 7 give "3,7". An empty array gives "".
					csv += ag.PK_ID;
				}
				return csv;
			}
		}

		/// <summary>
		/// Gets or sets the security permissions (that the user's Group(s) have), stored as an array of strings
		/// </summary>
		public string[] Permissions
		{
			get
			{
                return _Permissions;
			}
			set
			{
                _Permissions = value;
			}
		}

		/// <summary>
		/// PK_ID is -1 until a value is assigned. Groups and Permissions stay null until assigned.
		/// </summary>
		private int _PK_ID = -1;
		private string _Identity = "";
		private string _Email = "";
		private string _NT_Username = "";
		private string _RealName = "";
		private bool _IsSuperUser = false;
		private Systems.Security.AdministrationGroup[] _Groups = null;
		private string[] _Permissions = null;
    }
}
