/*
 * Checks that FluxConfig values agree with the Hashtable cached under "Flux.CONFIG", that an
 * unknown key yields an empty string, and that a rewrite of the application's Flux.Config is
 * picked up. The finally block puts the file back and waits for the seeded client name, so later
 * tests in the shared host read the original settings.
 */
using System.Collections;
using System.IO;
using System.Threading;
using System.Web;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class ConfigTests
	{
		private readonly FluxHost _Host;
		public ConfigTests(FluxHost host) { _Host = host; }

		[Fact]
		public void FluxConfigKeysAreCachedAndReloadedWhenTheFileChanges()
		{
			string file = Path.Combine(_Host.AppPath, "Settings", "Flux.Config"), original = File.ReadAllText(file);
			Assert.Equal("Selsania Flux|Selsania Flux|FORMS|flux@localhost|False|", _Host.Run(() => FluxConfig.ClientName + "|" + ((Hashtable)HttpRuntime.Cache["Flux.CONFIG"])["ClientName"]
				+ "|" + FluxConfig.Authentication + "|" + FluxConfig.SystemEmail + "|" + FluxConfig.EnableInProcSchedule + "|" + FluxConfig.Key("NoSuchKey")));
			try
			{
				File.WriteAllText(file, original.Replace("Selsania Flux", "Changed").Replace("FORMS", "WINDOWS"));
				Assert.Equal("Changed|WINDOWS", _Host.Run(() =>
				{
					// Polls up to 100 times at 100 ms, about ten seconds, because the changed
					// value is not expected to be visible at once; if it never appears, the
					// assertion fails on the old name.
					for (int i = 0; i < 100 && FluxConfig.ClientName != "Changed"; i++) Thread.Sleep(100);
					return FluxConfig.ClientName + "|" + FluxConfig.Authentication;
				}));
			}
			finally
			{
				File.WriteAllText(file, original);
				_Host.Run(() => { for (int i = 0; i < 100 && FluxConfig.ClientName != "Selsania Flux"; i++) Thread.Sleep(100); return 0; });
			}
		}
	}
}
