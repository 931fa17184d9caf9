/*
 * Tests the administration users and groups managers, and the AdministrationSecurity checks,
 * against seeded accounts and rows made by each test. It covers sign-in with stored credentials,
 * saving, sorting, group membership and deletion. Permission checks run for a group member, a
 * non-member, the super user, nobody and an unknown e-mail. GUID prefixes keep each run's rows
 * apart, and the tests delete them afterwards.
 */
using System;
using System.Linq;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Security;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class SecurityTests
	{
		private readonly FluxHost _Host;
		public SecurityTests(FluxHost host) { _Host = host; }

		[Fact]
		public void SeededUsersSignInWithTheirStoredCredentials()
		{
			string result = _Host.Run(() =>
			{
				AdministrationUsers users = new AdministrationUsers();
				AdministrationUser admin = users.GetUserByEmail("admin@flux.local");
				return admin.RealName + "|" + admin.IsSuperUser + "|" + string.Join(",", admin.Groups.Select(g => g.GroupName))
					+ "|" + (users.GetUserByFormCredentials("user@flux.local", "user") != null)
					+ "|" + (users.GetUserByFormCredentials("user@flux.local", "wrong") == null);
			});
			Assert.Equal("Flux Administrator|True|CMS Editors|True|True", result);
		}

		[Fact]
		public void UsersAndGroupsAreSavedSortedGroupedAndDeleted()
		{
			string result = _Host.Run(() =>
			{
				string p = Guid.NewGuid().ToString("N");
				AdministrationUsers users = new AdministrationUsers();
				AdministrationGroups groups = new AdministrationGroups();
				// Saved in the order c, a, b. RealName is the prefix plus the letter and the
				// e-mail starts with the letter, so both sorts can be read through mine.
				AdministrationUser[] made = new[] { "c", "a", "b" }.Select(n => new AdministrationUser { EMailAddress = n + p + "@t.local", RealName = p + n }).ToArray();
				foreach (AdministrationUser u in made) users.Save(u);
				AdministrationGroup g1 = new AdministrationGroup { GroupName = p + "1" }, g2 = new AdministrationGroup { PK_ID = 0, GroupName = p + "2" };
				groups.Save(g1);
				groups.Save(g2);
				Func<AdministrationUser[], string> mine = list => string.Concat(list.Where(u => u.RealName.StartsWith(p)).Select(u => u.RealName.Substring(p.Length)));
				// Expected "cab,abc,cba": the default list gives them as saved, RealName ascending
				// gives abc, and e-mail descending gives cba.
				string sorted = mine(users.GetAllUsers()) + "," + mine(users.GetAllUsers(AdministrationUsersSortOrder.RealName)) + "," + mine(users.GetAllUsers(AdministrationUsersSortOrder.EmailAddress, DataSortDirection.DESCENDING));
				users.SetPassword(made[0].PK_ID, "pw" + p);
				users.SetGroups(made[0].PK_ID, new[] { g1.PK_ID, g2.PK_ID });
				// SetGroups replaces the membership, so c ends up in g2 only. With a also added,
				// g1 is empty and g2 lists c and a, giving "2,,ca".
				users.SetGroups(made[0].PK_ID, new[] { g2.PK_ID });
				users.SetGroups(made[1].PK_ID, new[] { g2.PK_ID });
				string signIn = mine(new[] { users.GetUserByFormCredentials(made[0].EMailAddress, "pw" + p) }) + "," + (users.GetUserByFormCredentials(made[0].EMailAddress, "x") == null);
				string grouped = string.Join(",", groups.GetGroupsForUser(made[0].PK_ID).Select(g => g.GroupName.Substring(p.Length))) + "," + mine(users.GetAllUsersInGroup(g1.PK_ID)) + "," + mine(users.GetAllUsersInGroup(g2.PK_ID));
				users.DeleteByID(made[0].PK_ID);
				groups.DeleteByID(g2.PK_ID);
				// With g2 deleted, a has no groups left, so its membership went with the group.
				string deleted = (users.GetUserByID(made[0].PK_ID) == null) + "," + (groups.GetGroupByID(g2.PK_ID) == null) + "," + groups.GetGroupsForUser(made[1].PK_ID).Length;
				users.DeleteByID(made[1].PK_ID);
				users.DeleteByID(made[2].PK_ID);
				groups.DeleteByID(g1.PK_ID);
				return (made.All(u => u.PK_ID > 0) && g1.PK_ID > 0 && g2.PK_ID > 0) + "|" + sorted + "|" + signIn + "|" + grouped + "|" + deleted;
			});
			Assert.Equal("True|cab,abc,cba|c,True|2,,ca|True,True,0", result);
		}

		[Fact]
		public void PermissionsComeFromTheSignedInUsersGroupsOrSuperUser()
		{
			string result = _Host.Run(() =>
			{
				string p = Guid.NewGuid().ToString("N");
				AdministrationUsers users = new AdministrationUsers();
				AdministrationGroups groups = new AdministrationGroups();
				AdministrationGroup g = new AdministrationGroup { GroupName = p };
				groups.Save(g);
				groups.SetPermissions(g.PK_ID, new[] { p + "A", p + "B" });
				// SetPermissions replaces the list, so only B stays granted to the group.
				groups.SetPermissions(g.PK_ID, new[] { p + "B" });
				AdministrationUser member = new AdministrationUser { EMailAddress = "m" + p + "@t.local" }, other = new AdministrationUser { EMailAddress = "o" + p + "@t.local" };
				users.Save(member);
				users.Save(other);
				users.SetGroups(member.PK_ID, new[] { g.PK_ID });
				Func<string, string> check = email =>
				{
					Requests.SignIn(email);
					// IsMemberOfOneGroupID takes a comma-separated list of ids. The empty
					// permission counts as granted for every caller in the expected results.
					return AdministrationSecurity.UserHasPermission(p + "A") + "," + AdministrationSecurity.UserHasPermission(p + "B") + ","
						+ AdministrationSecurity.IsMemberOfOneGroupID("0," + g.PK_ID) + "," + AdministrationSecurity.UserHasPermission("");
				};
				// The finally block deletes the users and the group even if a check throws.
				try { return check(member.EMailAddress) + "|" + check(other.EMailAddress) + "|" + check("admin@flux.local") + "|" + check(null) + "|" + check("x" + p); }
				finally
				{
					users.DeleteByID(member.PK_ID);
					users.DeleteByID(other.PK_ID);
					groups.DeleteByID(g.PK_ID);
				}
			});
			// A member has B but not A. The super user has both permissions but is not in the
			// group. Nobody and an unknown e-mail fare the same as a non-member.
			Assert.Equal("False,True,True,True|False,False,False,True|True,True,False,True|False,False,False,True|False,False,False,True", result);
		}
	}
}
