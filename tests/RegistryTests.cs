/*
 * Tests FluxRegistry against the registry data manager. Absolute-root keys under a new GUID branch
 * return the given defaults before any write. The branch appears only after the first SetKey, a
 * later write replaces the value, and paths with or without leading and trailing slashes name the
 * same branch. CURRENT_USER keys belong to the signed-in user and are not seen at the absolute
 * root under the same path.
 */
using System;
using System.Linq;
using Selsania.Flux.Core.Systems.Registry;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class RegistryTests
	{
		private readonly FluxHost _Host;
		public RegistryTests(FluxHost host) { _Host = host; }

		[Fact]
		public void KeysAreTypedAndTheBranchIsCreatedOnFirstWrite()
		{
			string result = _Host.Run(() =>
			{
				string b = Guid.NewGuid().ToString("N");
				FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, "/Tests/" + b);
				// Nothing is stored yet, so each call returns its default, giving "7,True,none".
				string defaults = reg.GetKey("i", 7) + "," + reg.GetKey("f", true) + "," + reg.GetKey("s", "none");
				RegistryDataManager manager = new RegistryDataManager();
				Func<RegistryDataNode[], string, RegistryDataNode> child = (nodes, name) => nodes.FirstOrDefault(n => n.KeyName == name);
				RegistryDataNode tests = child(manager.GetChildrenFor(-1), "Tests");
				bool before = tests != null && child(tests.Children, b) != null;
				reg.SetKey("i", 42);
				reg.SetKey("i", 43);
				reg.SetKey("f", false);
				reg.SetKey("s", "text");
				FluxRegistry again = new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, "Tests/" + b + "/");
				RegistryDataNode branch = child(child(manager.GetChildrenFor(-1), "Tests").Children, b);
				// Reading the string key "s" with an int default gives 5, not the stored "text".
				return defaults + "|" + before + "|" + again.GetKey("i", 0) + "," + again.GetKey("f", true) + "," + again.GetKey("s", "") + "," + again.GetKey("s", 5)
					+ "|" + string.Join(",", branch.Children.Select(n => n.KeyName + "=" + n.ValueString));
			});
			Assert.Equal("7,True,none|False|43,False,text,5|i=43,f=False,s=text", result);
		}

		[Fact]
		public void CurrentUserSettingsBelongToTheSignedInUser()
		{
			string result = _Host.Run(() =>
			{
				string value = Guid.NewGuid().ToString("N");
				Requests.SignIn("admin@flux.local");
				new FluxRegistry(FluxRegistryRoot.CURRENT_USER, "/TestSettings").SetKey("Colour", value);
				string admin = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, "/TestSettings").GetKey("Colour", "none");
				// Starts a new request as another user, so the same CURRENT_USER path now resolves
				// to that user's settings.
				Requests.SignIn("user@flux.local");
				string user = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, "/TestSettings").GetKey("Colour", "none");
				return (admin == value) + "|" + user + "|" + new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, "/TestSettings").GetKey("Colour", "none");
			});
			Assert.Equal("True|none|none", result);
		}
	}
}
