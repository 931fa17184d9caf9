using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Assistant;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Systems.Security;

namespace Selsania.Flux.Core.Services.Security
{
	/// <summary>
	/// Security checks for the signed-in administration user, whose session is built once per request.
	/// FORMS: the forms identity name is the user's e-mail address; WINDOWS: it is the user's NT name.
	/// </summary>
	public static class AdministrationSecurity
	{
		/// <summary>
		/// HttpContext.Items lasts for one request, so the session is built at most once per
		/// request.
		/// </summary>
		private const string RequestItemKey = "Selsania.Flux.Core.Services.Security.AdministrationSecurity";

		/// <summary>
		/// Gets the security session of the signed-in user, or null when nobody known is signed in
		/// </summary>
		public static AdministrationSecuritySession GetSession()
		{
			HttpContext Context = HttpContext.Current;
			// This tests Contains rather than a null value. A null session (nobody known signed
			// in) is cached too and not looked up again within the request.
			if (Context.Items.Contains(RequestItemKey))
				return (AdministrationSecuritySession)Context.Items[RequestItemKey];

			AdministrationSecuritySession session = CreateSession(Context);
			Context.Items[RequestItemKey] = session;
			return session;
		}

		/// <summary>
		/// Checks that the signed-in user holds a permission (super users hold them all); an empty code needs none
		/// </summary>
		/// <param name="permissionCode">The permission code</param>
		public static bool UserHasPermission(string permissionCode)
		{
			if (String.IsNullOrEmpty(permissionCode)) return true;

			AdministrationSecuritySession session = GetSession();
			if (session == null) return false;
			if (session.IsSuperUser) return true;
			// Codes match exactly, including case.
			return Array.IndexOf(session.Permissions, permissionCode) >= 0;
		}

		/// <summary>
		/// Checks that the signed-in user is in one of the groups; an empty list means everyone
		/// </summary>
		/// <param name="csvGroupIDs">Comma separated group PK_IDs</param>
		public static bool IsMemberOfOneGroupID(string csvGroupIDs)
		{
			if (String.IsNullOrEmpty(csvGroupIDs)) return true;

			AdministrationSecuritySession session = GetSession();
			if (session == null) return false;
			// For example, "3,7" passes if the user is in group 3 or in group 7.
			foreach (int groupID in ListUtil.GetCSVInts(csvGroupIDs))
			{
				foreach (AdministrationGroup group in session.Groups)
				{
					if (group.PK_ID == groupID) return true;
				}
			}
			return false;
		}

		private static AdministrationSecuritySession CreateSession(HttpContext Context)
		{
			// Anonymous requests get no session.
			if (Context.User == null || !Context.User.Identity.IsAuthenticated) return null;

			AdministrationUser user;
			// The identity name is matched against the NT name or the e-mail address, depending on
			// the configured mode. A name with no matching user gives no session.
			if (FluxConfig.Authentication == FluxAuthenticationMode.WINDOWS)
				user = new AdministrationUsers().GetUserByNTName(Context.User.Identity.Name);
			else
				user = new AdministrationUsers().GetUserByEmail(Context.User.Identity.Name);
			if (user == null) return null;

			AdministrationSecuritySession session = new AdministrationSecuritySession();
			session.PK_ID = user.PK_ID;
			// A new GUID each time a session is built, which is once per request.
			session.Identity = Guid.NewGuid().ToString();
			session.Email = user.EMailAddress;
			session.NT_Username = user.NT_Username;
			session.RealName = user.RealName;
			session.IsSuperUser = user.IsSuperUser;
			session.Groups = user.Groups;

			// Permissions are the union of all the user's groups' codes, each kept once, in
			// first-seen order.
			List<string> permissions = new List<string>();
			GroupPermissions manager = new GroupPermissions();
			foreach (AdministrationGroup group in session.Groups)
			{
				foreach (string code in manager.GetPermissionCodes(group.PK_ID))
				{
					if (!permissions.Contains(code)) permissions.Add(code);
				}
			}
			session.Permissions = permissions.ToArray();

			return session;
		}

		/// <summary>
		/// Reads the permission codes granted to a group (coreAdminGroupsGrantPermission)
		/// </summary>
		private class GroupPermissions : BaseManager
		{
			public string[] GetPermissionCodes(int GroupID)
			{
				DataTable ResultSet = new DataTable();

				EstablishConnection();
				try
				{
					SqlDataAdapter DataCommand = CreateDataAdapter("coreAdminGroupsGetPermissions");
					DataCommand.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@groupid", SqlDbType.Int, 4, GroupID));
					DataCommand.Fill(ResultSet);
				}
				finally
				{
					// The connection is released before the rows are read; the filled DataTable
					// holds them.
					ReleaseConnection();
				}

				List<string> codes = new List<string>();
				foreach (DataRow dr in ResultSet.Rows)
					codes.Add(new AdminGroupPermission(dr).Permission);

				return codes.ToArray();
			}
		}
	}
}
