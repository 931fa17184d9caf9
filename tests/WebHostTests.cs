using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Selsania.Flux.Tests
{
	public class WebHostTests
	{
		private class CookieClient : WebClient
		{
			public readonly CookieContainer Cookies = new CookieContainer();
			public Uri LastUri;
			protected override WebRequest GetWebRequest(Uri address)
			{
				HttpWebRequest r = (HttpWebRequest)base.GetWebRequest(address);
				r.CookieContainer = Cookies;
				return r;
			}
			protected override WebResponse GetWebResponse(WebRequest request)
			{
				WebResponse response = base.GetWebResponse(request);
				LastUri = response.ResponseUri;
				return response;
			}
		}

		private static string SignIn(CookieClient client, string email, string password)
		{
			string url = Environment.GetEnvironmentVariable("FLUX_URL") + "login.aspx";
			string form = client.DownloadString(url);
			NameValueCollection fields = new NameValueCollection();
			foreach (Match m in Regex.Matches(form, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
				fields[m.Groups[1].Value] = m.Groups[2].Value;
			fields["Email"] = email;
			fields["Password"] = password;
			fields["Go"] = "Sign in";
			return Encoding.UTF8.GetString(client.UploadValues(url, fields));
		}

		[Fact]
		public void SuperUserSignsInAtTheRunningHostAndAWrongPasswordIsRefused()
		{
			CookieClient client = new CookieClient();
			Assert.Contains("Signed in as: admin@flux.local", SignIn(client, "admin@flux.local", "admin"));
			Assert.EndsWith("/default.aspx", client.LastUri.AbsolutePath);
			string refused = SignIn(new CookieClient(), "admin@flux.local", "wrong");
			Assert.Contains("Unknown e-mail address or password.", refused);
			Assert.Contains("name=\"Password\"", refused);
		}
	}
}
