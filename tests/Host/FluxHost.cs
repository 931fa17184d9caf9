/*
 * Provides the xUnit collection fixture shared by every test class in the "host" collection. The
 * constructor builds a temporary application folder and starts an ASP.NET application domain over
 * it, which returns a HostProxy living in that domain. Run hands a delegate to the proxy, which
 * invokes it under a fresh HttpContext. Page pushes a full request through
 * HttpRuntime.ProcessRequest, using a PageRequest that records status, Location and body into a
 * serializable PageResult. Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Xunit;

namespace Selsania.Flux.Tests.Host
{
	/// <summary>
	/// Runs test code inside a real ASP.NET application domain (the way the web host runs the framework):
	/// a copy of web/ with tests/data over it and the built assemblies in bin/, each call inside a request.
	/// </summary>
	public class FluxHost : IDisposable
	{
		/// <summary>
		/// Root of the temporary application. Tests edit files under it, for example
		/// Settings/Flux.Config.
		/// </summary>
		public readonly string AppPath;
		private readonly HostProxy _Proxy;

		public FluxHost()
		{
			string repo = FindRepo();
			AppPath = Path.Combine(Path.GetTempPath(), "flux-test-" + Guid.NewGuid().ToString("N"));
			CopyTree(Path.Combine(repo, "web"), AppPath);
			// Copied after web/ so that files in tests/data with the same relative path overwrite
			// the web versions.
			CopyTree(Path.Combine(repo, "tests", "data"), AppPath);
			string bin = Path.Combine(AppPath, "bin");
			Directory.CreateDirectory(bin);
			// CodeBase is a URI, hence the Uri conversion. Every dll beside the test assembly goes
			// into bin/ so the new domain can load both the framework and the test code.
			foreach (string f in Directory.GetFiles(Path.GetDirectoryName(new Uri(typeof(FluxHost).Assembly.CodeBase).LocalPath), "*.dll"))
				File.Copy(f, Path.Combine(bin, Path.GetFileName(f)), true);
			// The HostProxy is created inside the new application domain, and calls on _Proxy are
			// marshalled into it.
			_Proxy = (HostProxy)ApplicationHost.CreateApplicationHost(typeof(HostProxy), "/", AppPath);
		}

		/// <summary>Runs f in the web application, inside a request for page?query.</summary>
		public T Run<T>(Func<T> f, string page = "default.aspx", string query = "")
		{
			// The delegate is invoked in the web domain, and its result comes back as object and
			// is cast to T.
			return (T)_Proxy.Run(f, page, query);
		}

		/// <summary>Requests page?query through the ASP.NET pipeline (signed in as email unless null; form is a url-encoded
		/// body to post (of contentType, url-encoded by default), host the requested host name): { status, Location header, body }.</summary>
		public PageResult Page(string page, string query = "", string email = null, string form = null, string host = "localhost", string contentType = null)
		{
			return _Proxy.Page(page, query, email, form, host, contentType);
		}

		public void Dispose()
		{
			// Any failure to delete is ignored so that disposing the fixture does not throw.
			try { Directory.Delete(AppPath, true); } catch { }
		}

		private static string FindRepo()
		{
			string d = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test base directory to the folder holding SelsaniaFlux.slnx.
			// TrimEnd makes each step drop a whole level. If no ancestor has the file, d becomes
			// null above the root and Path.Combine throws.
			while (!File.Exists(Path.Combine(d, "SelsaniaFlux.slnx")))
				d = Path.GetDirectoryName(d.TrimEnd('/'));
			return d;
		}

		/// <summary>
		/// A missing source folder copies nothing. Target paths come from replacing from with to in
		/// each path string. Files under bin or obj are skipped, matched with '/' separators,
		/// although their directories are still created.
		/// </summary>
		private static void CopyTree(string from, string to)
		{
			if (!Directory.Exists(from)) return;
			foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(from, to));
			// Creates the root even when the source has no subdirectories, so the file copies
			// below have a target.
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				if (f.Contains("/bin/") || f.Contains("/obj/")) continue;
				File.Copy(f, f.Replace(from, to), true);
			}
		}
	}

	public class HostProxy : MarshalByRefObject
	{
		/// <summary>
		/// A null lease keeps the proxy alive for the domain's lifetime, so remote calls do not
		/// fail after the default lease expires.
		/// </summary>
		public override object InitializeLifetimeService() { return null; }

		public object Run(Delegate f, string page, string query)
		{
			// The request writes its output to TextWriter.Null. The context is cleared in finally
			// so it does not carry over to the next call on this thread.
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, query, TextWriter.Null));
			try { return f.DynamicInvoke(); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
			finally { HttpContext.Current = null; }
		}

		public PageResult Page(string page, string query, string email, string form, string host, string contentType)
		{
			// When an e-mail is given, this builds a forms-authentication cookie holding a
			// non-persistent ticket valid for 30 minutes.
			string cookie = email == null ? null : FormsAuthentication.FormsCookieName + "="
				+ FormsAuthentication.Encrypt(new FormsAuthenticationTicket(email, false, 30));
			StringWriter output = new StringWriter();
			PageRequest request = new PageRequest(page, query, output, form, cookie, host, contentType);
			HttpRuntime.ProcessRequest(request);
			// Waits for EndOfRequest for at most 120000 ms, that is two minutes. On timeout it
			// returns whatever status and headers were captured by then.
			request.Done.WaitOne(120000);
			request.Result.Body = output.ToString();
			return request.Result;
		}
	}

	[Serializable]
	public class PageResult
	{
		public int Status;
		public string Location, Body;

		/// <summary>The url-encoded post back of this page's hidden fields with these name/value pairs.</summary>
		public string PostBack(params string[] fields)
		{
			List<string> body = new List<string>();
			foreach (Match m in Regex.Matches(Body, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				if (Array.IndexOf(fields, m.Groups[1].Value) % 2 != 0)
					body.Add(m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)));
			// Expects an even number of arguments, since fields[i + 1] is read for every name.
			for (int i = 0; i < fields.Length; i += 2)
				body.Add(fields[i] + "=" + HttpUtility.UrlEncode(fields[i + 1]));
			return string.Join("&", body);
		}
	}

	/// <summary>
	/// Supplies the method, body, cookie and host to the runtime, and records the status and
	/// Location into Result.
	/// </summary>
	internal class PageRequest : SimpleWorkerRequest
	{
		private readonly byte[] _Form;
		private readonly string _Cookie, _Host, _Page, _ContentType;
		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		public readonly PageResult Result = new PageResult();

		public PageRequest(string page, string query, TextWriter output, string form, string cookie, string host, string contentType) : base(page, query, output)
		{
			_Form = form == null ? null : Encoding.UTF8.GetBytes(form);
			_Cookie = cookie;
			_Host = host;
			_Page = page;
			_ContentType = contentType ?? "application/x-www-form-urlencoded";
		}

		// SimpleWorkerRequest takes what follows the first '/' as path info: a page in a folder is the file itself
		public override string GetFilePath() { return "/" + _Page; }
		public override string GetPathInfo() { return ""; }
		/// <summary>
		/// Maps the page onto its file under the application root.
		/// </summary>
		public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, _Page); }
		public override string GetHttpVerbName() { return _Form == null ? "GET" : "POST"; }
		public override string GetServerName() { return _Host; }
		public override byte[] GetPreloadedEntityBody() { return _Form; }
		/// <summary>
		/// The whole form is supplied up front, so the runtime has no further body to read.
		/// </summary>
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override string GetKnownRequestHeader(int index)
		{
			switch (index)
			{
				// Content type and length are only sent with a body, matching the GET/POST choice
				// above.
				case HeaderContentType: return _Form == null ? null : _ContentType;
				case HeaderContentLength: return _Form == null ? null : _Form.Length.ToString();
				case HeaderCookie: return _Cookie;
				case HeaderHost: return _Host;
			}
			return base.GetKnownRequestHeader(index);
		}
		/// <summary>
		/// Only the status code and the Location header are kept; every other response header is
		/// dropped.
		/// </summary>
		public override void SendStatus(int statusCode, string statusDescription) { Result.Status = statusCode; }
		public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderLocation) Result.Location = value; }
		public override void SendUnknownResponseHeader(string name, string value) { if (name == "Location") Result.Location = value; }
		/// <summary>
		/// Signals Done, which Page waits on before reading the body.
		/// </summary>
		public override void EndOfRequest() { Done.Set(); }
	}

	/// <summary>
	/// Makes one FluxHost for all classes marked [Collection("host")], disposed after the last of
	/// them. xUnit does not run tests in one collection in parallel.
	/// </summary>
	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<FluxHost> { }
}
