/*
 * Exercises the core service helpers one at a time: the property bag's XML round trip, the encoded
 * state string, file scanning and sorting, web path checks, safe XML reads with defaults, the CSV
 * list helpers and the session-held setup dictionary. Tests that use HttpContext.Current run their
 * body through _Host.Run, which hands the lambda's return value back to the assertions outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using Selsania.Flux.Core.Collections;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Assistant;
using Selsania.Flux.Core.Services.FileSystem;
using Selsania.Flux.Core.Services.State;
using Selsania.Flux.Core.Services.XML;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class ServicesTests
	{
		private readonly FluxHost _Host;
		public ServicesTests(FluxHost host) { _Host = host; }

		[Fact]
		public void PropertyBagRoundTripsAndIgnoresBadXml()
		{
			PropertyBag bag = new PropertyBag();
			bag.Add("ToEmail", "a@b.c");
			// Markup characters in a value must come back unchanged after Serialise and the parse
			// in the constructor.
			bag.Add("Body", "<hello> & bye");
			PropertyBag back = new PropertyBag(bag.Serialise());
			Assert.Equal("a@b.c", back.Get("ToEmail", ""));
			Assert.Equal("<hello> & bye", back.Get("Body", ""));
			Assert.Equal("none", back.Get("Missing", "none"));
			// Malformed XML gives an empty bag instead of an exception.
			Assert.Empty(new PropertyBag("<not xml"));
		}

		[Fact]
		public void StateRememberRoundTripsTypedValuesThroughItsEncodedString()
		{
			string result = _Host.Run(() =>
			{
				StateRemember s = new StateRemember();
				s.Remember("page", 3);
				s.Remember("open", true);
				s.Remember("dir", DataSortDirection.DESCENDING);
				s.Remember("text", "a b&c");
				// Both the key and the value contain a tilde and a tab, so this case checks that
				// the encoding escapes them instead of splitting on them.
				s.Remember("sep~\t", "x~y\tz");
				StateRemember back = new StateRemember(s.ToString());
				// The default's type picks the conversion. "text" holds a string that is not a
				// number, so Recall("text", 7) returns the default 7. The cast to Enum selects the
				// enum overload.
				return back.Recall("page", -1) + "|" + back.Recall("open", false) + "|" + back.Recall("dir", (Enum)DataSortDirection.ASCENDING)
					+ "|" + back.Recall("text", "") + "|" + back.Recall("text", 7) + "|" + back.Recall("gone", "default") + "|" + back.Recall("sep~\t", "lost");
			});
			Assert.Equal("3|True|DESCENDING|a b&c|7|default|x~y\tz", result);
		}

		[Theory]
		[InlineData("Name", DataSortDirection.ASCENDING, "a.txt,b.gif,c.css")]
		[InlineData("name", DataSortDirection.DESCENDING, "c.css,b.gif,a.txt")]
		[InlineData("LENGTH", DataSortDirection.ASCENDING, "c.css,a.txt,b.gif")]
		[InlineData("LENGTH", DataSortDirection.DESCENDING, "b.gif,a.txt,c.css")]
		[InlineData("Extension", DataSortDirection.ASCENDING, "c.css,b.gif,a.txt")]
		[InlineData("Extension", DataSortDirection.DESCENDING, "a.txt,b.gif,c.css")]
		[InlineData("Unknown", DataSortDirection.DESCENDING, "a.txt,b.gif,c.css")]
		public void FileSortServiceSortsByEachExpressionAndDirection(string expression, DataSortDirection direction, string expected)
		{
			string dir = Path.Combine(Path.GetTempPath(), "flux-sort-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The three files are 5, 10 and 1 bytes, so sorting by length ascending gives c.css,
			// a.txt, b.gif.
			File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");
			File.WriteAllText(Path.Combine(dir, "b.gif"), "1234567890");
			File.WriteAllText(Path.Combine(dir, "c.css"), "1");
			// Ordering by name first gives SortData a known input order, which the "Unknown" case
			// expects back unchanged even with DESCENDING.
			List<FileInfo> files = new FileScanService().GetFilesInPath(dir, "*.*").OrderBy(f => f.Name).ToList();
			string sorted = string.Join(",", new FileSortService().SortData(files, expression, direction).Select(f => f.Name));
			Directory.Delete(dir, true);
			Assert.Equal(expected, sorted);
		}

		[Fact]
		public void FilesAreFoundUnderAWebPathAndPathsAreCheckedOrCreated()
		{
			string result = _Host.Run(() =>
			{
				FileScanService fs = new FileScanService();
				PathCheckService pc = new PathCheckService();
				string dir = "~/tmp-" + Guid.NewGuid().ToString("N");
				// A non-recursive search of the extensions folder itself finds no add-in file. The
				// recursive search with two semicolon-separated patterns lists each matching file
				// once, even though one name matches both patterns.
				string r = fs.SearchFilesInWebPath("~/extensions/", "*.addin.config", false).Count + "|"
					+ string.Join(",", fs.SearchFilesInWebPath("~/extensions/", "*.addin.config;*.config", true).Cast<string>().Select(Path.GetFileName).OrderBy(n => n)) + "|"
					+ string.Join(",", fs.GetFilesInWebPath("~/Settings/", "Flux.Config").Select(f => f.Name)) + "|"
					+ pc.PathExists("~/Settings/") + "," + pc.PathExists(dir + "/a") + "," + pc.PathCreate(dir + "/a/b") + "," + Directory.Exists(HttpContext.Current.Server.MapPath(dir + "/a/b"));
				Directory.Delete(HttpContext.Current.Server.MapPath(dir), true);
				return r;
			});
			Assert.Equal("0|ExampleWorkflow.addin.config,Tests.addin.config|Flux.Config|True,False,True,True", result);
		}

		[Fact]
		public void XmlValuesFallBackToTheirDefaultsAndCsvListsAreParsed()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<a n='5' b='true' d='2024-02-03' g='6f1c2d3e-4b5a-4c7d-8e9f-0a1b2c3d4e5f' bad='x'><c>text</c><c/></a>");
			XmlUtilityService x = new XmlUtilityService();
			XmlNode a = doc.DocumentElement;
			// Each failed read falls back to its default: "x" is not an int, a bool or a Guid, and
			// a missing attribute or a null node also gives the default. The XPath overload
			// returns the first c element's text, and GetSafeChildren counts both c children.
			Assert.Equal("5,-1,-1,True,False,2024-02-03,6f1c2d3e-4b5a-4c7d-8e9f-0a1b2c3d4e5f,00000000-0000-0000-0000-000000000000,none,text,none,2", string.Join(",",
				x.GetSafe(a, "n", -1), x.GetSafe(a, "bad", -1), x.GetSafe(a, "missing", -1), x.GetSafe(a, "b", false), x.GetSafe(a, "bad", false),
				x.GetSafe(a, "d", DateTime.MinValue).ToString("yyyy-MM-dd"), x.GetSafe(a, "g", Guid.Empty), x.GetSafe(a, "bad", Guid.Empty), x.GetSafe((XmlNode)null, "n", "none"),
				x.GetSafe(doc, "/a/c", "none"), x.GetSafe(doc, "/a/z", "none"), x.GetSafeChildren(doc, "/a").Count));
			// Entries that are not integers are skipped, so "1,x,3" gives 1 and 3.
			Assert.Equal(new[] { 1, 3 }, ListUtil.GetCSVInts("1,x,3"));
			// DeDupeList keeps first occurrences in their order before the join with the given
			// separator.
			Assert.Equal("a;b", ListUtil.GetArrayAsCSV(ListUtil.DeDupeList(new object[] { "a", "b", "a" }).ToArray(), ";"));
		}

		[Fact]
		public void TheSetupDictionaryLivesInTheSessionAndBuildsConnectionStrings()
		{
			string result = _Host.Run(() =>
			{
				// A fresh in-process session is attached to the current context so the
				// session-backed dictionaries have a session to live in.
				SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
					new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
				SetupDictionarySession.Config["SQLServer"] = "db1";
				SetupDictionarySession.Config["SQLAuthMode"] = "SQL";
				SetupDictionarySession.Config["SQLServerUsername"] = "sa";
				SetupDictionarySession.Config["SQLServerPassword"] = "pw";
				SetupDictionarySession.Config["SQLServerDatabase"] = "flux";
				// In SQL mode the string carries server, user, password and database. The expected
				// second string, built with false, has no database part.
				string sql = SetupDictionarySession.GetConnectionString(true);
				// The value is written through SessionDictionary and read by
				// SetupDictionarySession; the final reference comparison with Session["SetupDic"]
				// shows they share one object. The count stays 5 because this overwrites an
				// existing key.
				SessionDictionary.Config["SQLAuthMode"] = "WINDOWS";
				return sql + "|" + SetupDictionarySession.GetConnectionString(false) + "|" + SessionDictionary.AsArray().Length + "|" + (HttpContext.Current.Session["SetupDic"] == SessionDictionary.Config);
			});
			Assert.Equal("server=db1;user=sa;pwd=pw;database=flux;Language=British;|server=db1;trusted_connection=yes;Language=British;|5|True", result);
		}
	}
}
