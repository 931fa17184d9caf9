using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selsania.Flux.Core.Data;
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
			bag.Add("Body", "<hello> & bye");
			PropertyBag back = new PropertyBag(bag.Serialise());
			Assert.Equal("a@b.c", back.Get("ToEmail", ""));
			Assert.Equal("<hello> & bye", back.Get("Body", ""));
			Assert.Equal("none", back.Get("Missing", "none"));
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
				StateRemember back = new StateRemember(s.ToString());
				return back.Recall("page", -1) + "|" + back.Recall("open", false) + "|" + back.Recall("dir", (Enum)DataSortDirection.ASCENDING)
					+ "|" + back.Recall("text", "") + "|" + back.Recall("text", 7) + "|" + back.Recall("gone", "default");
			});
			Assert.Equal("3|True|DESCENDING|a b&c|7|default", result);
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
			File.WriteAllText(Path.Combine(dir, "a.txt"), "12345");
			File.WriteAllText(Path.Combine(dir, "b.gif"), "1234567890");
			File.WriteAllText(Path.Combine(dir, "c.css"), "1");
			List<FileInfo> files = new FileScanService().GetFilesInPath(dir, "*.*").OrderBy(f => f.Name).ToList();
			string sorted = string.Join(",", new FileSortService().SortData(files, expression, direction).Select(f => f.Name));
			Directory.Delete(dir, true);
			Assert.Equal(expected, sorted);
		}
	}
}
