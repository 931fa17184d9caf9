using System;
using System.Linq;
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
	}
}
