using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class WebHostTests
	{
		private readonly FluxHost _Host;
		public WebHostTests(FluxHost host) { _Host = host; }

		[Fact]
		public void SignInPageIsServedThroughTheRewriterModule()
		{
			string page = _Host.Get("login.aspx");
			Assert.Contains("name=\"Email\"", page);
			Assert.Contains("name=\"Password\"", page);
		}
	}
}
