/*
 * Talks over HTTP to an application already running at the address in the FLUX_URL environment
 * variable, and reaches its database directly through a SQL connection. The address must end with
 * a slash, because page names are appended to it. CookieClient keeps one cookie container per
 * client so the sign-in cookie carries across requests, and it records the final response address
 * after redirects.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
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
			// Copies the page's hidden ASP.NET fields, such as view state, so the posted form is
			// accepted as a post-back of that page.
			foreach (Match m in Regex.Matches(form, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
				fields[m.Groups[1].Value] = m.Groups[2].Value;
			fields["Email"] = email;
			fields["Password"] = password;
			fields["Go"] = "Sign in";
			return Encoding.UTF8.GetString(client.UploadValues(url, fields));
		}

		/// <summary>Runs sql on the started application's database (the MainDSN written in web/Settings/Flux.Config).</summary>
		private static void AppSql(string sql)
		{
			using (SqlConnection conn = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=flux;User ID=flux;Password=flux"))
			{
				conn.Open();
				new SqlCommand(sql, conn).ExecuteNonQuery();
			}
		}

		[Fact]
		public void SuperUserSignsInAtTheRunningHostAndAWrongPasswordIsRefused()
		{
			CookieClient client = new CookieClient();
			Assert.Contains("Signed in as: admin@flux.local", SignIn(client, "admin@flux.local", "admin"));
			// A good sign-in is redirected to the default page, which LastUri shows.
			Assert.EndsWith("/default.aspx", client.LastUri.AbsolutePath);
			// A new client with no cookies tries a wrong password, and the form comes back with
			// the message.
			string refused = SignIn(new CookieClient(), "admin@flux.local", "wrong");
			Assert.Contains("Unknown e-mail address or password.", refused);
			Assert.Contains("name=\"Password\"", refused);

			// a node with no published version, on a mapped host, answers 404 through the Template page
			string name = "d" + Guid.NewGuid().ToString("N"), host = name + ".example";
			// Creates a page node with a unique name and maps a unique host name to it, so the
			// request below can reach it through its Host header.
			AppSql(String.Format("SELECT coreCMSMapSave(-1, '{0}', (coreCmsCreateNew(fk_stypeid => 'page', nodename => '{1}', useridowner => 1)).cid, -1)", host, name));
			HttpWebRequest draft = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("FLUX_URL") + name + ".aspx");
			draft.Host = host;
			HttpStatusCode status;
			// GetResponse throws WebException for a 404, so the status is read from the
			// exception's response.
			try { status = ((HttpWebResponse)draft.GetResponse()).StatusCode; }
			catch (WebException ex) { status = ((HttpWebResponse)ex.Response).StatusCode; }
			// Cleanup runs before the assertion, so a wrong status does not leave the mapping
			// behind.
			AppSql(String.Format("SELECT coreCmsDelete(fk_homepage), coreCMSMapDelete(pk_id) FROM coreCmsMappings WHERE domain = '{0}'", host));
			Assert.Equal(HttpStatusCode.NotFound, status);
		}
	}
}
