using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Selsania.Flux.Tests.Host
{
	/// <summary>
	/// Runs test code inside a real ASP.NET application domain (the way the web host runs the framework):
	/// a copy of web/ with tests/data over it and the built assemblies in bin/, each call inside a request.
	/// </summary>
	public class FluxHost : IDisposable
	{
		public readonly string AppPath;
		private readonly HostProxy _Proxy;

		public FluxHost()
		{
			string repo = FindRepo();
			AppPath = Path.Combine(Path.GetTempPath(), "flux-test-" + Guid.NewGuid().ToString("N"));
			CopyTree(Path.Combine(repo, "web"), AppPath);
			CopyTree(Path.Combine(repo, "tests", "data"), AppPath);
			string bin = Path.Combine(AppPath, "bin");
			Directory.CreateDirectory(bin);
			foreach (string f in Directory.GetFiles(Path.GetDirectoryName(new Uri(typeof(FluxHost).Assembly.CodeBase).LocalPath), "*.dll"))
				File.Copy(f, Path.Combine(bin, Path.GetFileName(f)), true);
			_Proxy = (HostProxy)ApplicationHost.CreateApplicationHost(typeof(HostProxy), "/", AppPath);
		}

		/// <summary>Runs f in the web application, inside a request for page?query.</summary>
		public T Run<T>(Func<T> f, string page = "default.aspx", string query = "")
		{
			return (T)_Proxy.Run(f, page, query);
		}

		public void Dispose()
		{
			try { Directory.Delete(AppPath, true); } catch { }
		}

		private static string FindRepo()
		{
			string d = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(d, "SelsaniaFlux.slnx")))
				d = Path.GetDirectoryName(d.TrimEnd('/'));
			return d;
		}

		private static void CopyTree(string from, string to)
		{
			if (!Directory.Exists(from)) return;
			foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(from, to));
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
		public override object InitializeLifetimeService() { return null; }

		public object Run(Delegate f, string page, string query)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, query, TextWriter.Null));
			try { return f.DynamicInvoke(); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
			finally { HttpContext.Current = null; }
		}
	}

	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<FluxHost> { }
}
