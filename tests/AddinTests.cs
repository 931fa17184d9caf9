using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Xml;
using Selsania.Flux.Core.Codons.SimpleCodons;
using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Systems.Addins;
using Selsania.Flux.Core.Systems.Asset;
using Selsania.Flux.Core.Systems.UI.Taskpad;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Tests.Host;
using Xunit;
using AssetActionContext = Selsania.Flux.Core.Codons.Asset.AssetActionContext;

namespace Selsania.Flux.Tests
{
	/// <summary>
	/// Tests in the "host" collection share one FluxHost, and xUnit never runs tests of the same
	/// collection in parallel, so one test's sign-in or add-in files cannot leak into another while
	/// it runs.
	/// </summary>
	[Collection("host")]
	public class AddinTests
	{
		private readonly FluxHost _Host;
		public AddinTests(FluxHost host) { _Host = host; }

		[Fact]
		public void AddinTreeLoadsTheWebApplicationsAddinFiles()
		{
			// The values are joined with '|' and split again below, so none of them may contain
			// '|', or every index after it shifts.
			string result = _Host.Run(() =>
			{
				Handler h = new Handlers().GetHandlerByID("ExampleWorkflow");
				AssetFilter[] filters = new AssetFilters().GetAllFilters();
				object limit = AddinTree.Tree.GetTreeNode("/Flux/CMS/Settings").BuildChildItem("VersionLimit", null);
				return h.Class + "|" + string.Join(",", filters.Select(f => f.Text + ":" + f.Mask)) + "|" + limit + "|"
					+ (new Handlers().GetHandlerByID("NoSuchHandler") == null) + "|" + AddinTree.Tree.GetTreeDump().Count;
			});
			string[] parts = result.Split('|');
			Assert.Equal("Example.Workflow.WFHandler, Example.Workflow", parts[0]);
			Assert.Equal("Images:*.jpg;*.jpeg;*.gif;*.png,Documents:*.pdf;*.doc;*.txt", parts[1]);
			Assert.Equal("5", parts[2]);
			Assert.Equal("True", parts[3]);
			// Only checks that the dump holds more than the few nodes named above; the exact count
			// changes with every add-in file.
			Assert.True(int.Parse(parts[4]) > 5);
		}

		[Fact]
		public void CodonsAreBuiltFromTheirTagsWithRequiredAttributesEnforced()
		{
			string result = _Host.Run(() =>
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<x><String id='Greeting' value='Hello'/><String value='NoId'/><Nothing id='n'/>"
					+ "<Class id='c' class='System.Text.StringBuilder'/></x>");
				ICodon codon = AddinTree.Tree.CreateCodon((XmlElement)doc.DocumentElement.ChildNodes[0]);
				string r = codon.ID + ":" + codon.BuildItem(null, null);
				// Child 1 is a String without id and child 2 a tag with no codon; each must throw,
				// and its message is appended in place of "built".
				foreach (int n in new[] { 1, 2 })
				{
					try { AddinTree.Tree.CreateCodon((XmlElement)doc.DocumentElement.ChildNodes[n]); r += "|built"; }
					catch (Exception e) { r += "|" + e.Message; }
				}
				return r + "|" + AddinTree.Tree.CreateCodon((XmlElement)doc.DocumentElement.ChildNodes[3]).BuildItem(null, null).GetType().Name;
			});
			Assert.Equal("Greeting:Hello|id is required for the node String|Tag Nothing does not have an associated codon|StringBuilder", result);
		}

		[Fact]
		public void CodonBuilderNeedsAnXmlCodonNameAndBuildsACodon()
		{
			CodonBuilder builder = new CodonBuilder(typeof(StringCodon).AssemblyQualifiedName);
			Assert.Equal("String", builder.TagName);
			Assert.IsType<StringCodon>(builder.BuildCodon());
			// Assert.Throws matches the exact type, so these must throw Exception itself, not a
			// subclass: a type that is not a codon, then a type name that does not resolve.
			Assert.Throws<Exception>(() => new CodonBuilder(typeof(AddinTests).AssemblyQualifiedName));
			Assert.Throws<Exception>(() => new CodonBuilder("No.Such.Type"));
		}

		[Fact]
		public void AssetActionsAndTaskpadsAreBuiltForTheSelectionAndTheUser()
		{
			string result = _Host.Run(() =>
			{
				Page page = new Page { AppRelativeVirtualPath = "~/default.aspx" };
				Func<string, string, string> actions = (path, file) => string.Join(",", AddinTree.Tree.GetTreeNode("/Flux/Tests/Actions")
					.BuildChildItems(new AssetActionContext(page, path, file)).Cast<AssetActionButton>().Select(b => b.Caption + "=" + b.ActionUrl));
				Func<string> taskpad = () => string.Join(",", AddinTree.Tree.GetTreeNode("/Flux/Tests/Taskpad").BuildChildItems(null).Cast<TaskpadControl>().Select(t => t.ID + ":" + t.Title + ":" + t.Ascx));
				// The sign-in holds for the rest of the lambda; the plain user signed in below
				// gets no taskpad, which is why the expected result ends with an empty field.
				Requests.SignIn("admin@flux.local");
				AddinTreeNode open = AddinTree.Tree.GetTreeNode("/Flux/Asset/Actions");
				string r = actions("~/assets", "") + "|" + actions("~/assets/docs", "") + "|" + actions("~/assets/docs", "a.txt") + "|" + actions("~/assets/docs", "b.gif") + "|"
					+ ((AssetActionButton)open.BuildChildItem("Open", new AssetActionContext(page, "~/assets/docs", "b.gif"))).ActionUrl + "|"
					+ (open.BuildChildItem("Open", new AssetActionContext(page, "~/assets/docs", "")) == null) + "|" + taskpad();
				Requests.SignIn("user@flux.local");
				return r + "|" + actions("~/assets/docs", "c.css") + "|" + taskpad();
			});
			Assert.Equal("Browse=browse.aspx?p=~/assets,Delete=delete.aspx?f=~/assets/|Browse=browse.aspx?p=~/assets/docs,Delete=delete.aspx?f=~/assets/docs/"
				+ "|Delete=delete.aspx?f=~/assets/docs/a.txt,Edit=edit.aspx?f=~/assets/docs/a.txt|Delete=delete.aspx?f=~/assets/docs/b.gif"
				+ "|/assets/docs/b.gif|True|Tasks:My tasks:~/admin/tasks.ascx|Edit=edit.aspx?f=~/assets/docs/c.css|", result);
		}

		[Fact]
		public void TheTreeIsRebuiltWhenAnAddinFileChangesAndSkipsAGuidAlreadyLoaded()
		{
			// Fresh goes under extensions with a new GUID and must load; Dup goes under Settings
			// and its path must stay absent (the "True" after the first '|').
			string fresh = Path.Combine(_Host.AppPath, "extensions", "Fresh.addin.config"), dup = Path.Combine(_Host.AppPath, "Settings", "Dup.addin.config");
			Assert.Null(_Host.Run(() => AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Tests/Fresh")));
			try
			{
				File.WriteAllText(fresh, "<Addin Name='Fresh' GUID='0d5c9a52-5f3e-4f7a-9f55-8c1d2b3a4e01' Version='2.0'><Extension path='/Flux/Tests/Fresh'><String id='s' value='new'/></Extension></Addin>");
				File.WriteAllText(dup, "<Addin Name='Dup' GUID='6f1c2d3e-4b5a-4c7d-8e9f-0a1b2c3d4e5f'><Extension path='/Flux/Tests/Dup'><String id='s' value='dup'/></Extension></Addin>");
				string result = _Host.Run(() =>
				{
					// Polls for up to 100 × 100 ms = 10 s until the change to the add-in files has
					// rebuilt the tree.
					for (int i = 0; i < 100 && AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Tests/Fresh") == null; i++) Thread.Sleep(100);
					// Read once so every check below uses the same tree instance.
					AddinTree tree = AddinTree.Tree;
					DataTable known = new DataTable();
					// Insert, select and delete run as one batch, so the row exists only for this
					// read; the quoted "AddinName" is a case-sensitive identifier in PostgreSQL,
					// to which text batches pass unchanged.
					using (SqlConnection c = new SqlConnection(FluxConfig.MainDSN))
						new SqlDataAdapter("INSERT INTO coreKnownAddins (guid, addinname, versionstring) VALUES ('0d5c9a52-5f3e-4f7a-9f55-8c1d2b3a4e01', 'Fresh', '2.0');"
							+ " SELECT * FROM vKnownAddin WHERE \"AddinName\" = 'Fresh'; DELETE FROM coreKnownAddins WHERE addinname = 'Fresh'", c).Fill(known);
					KnownAddin k = new KnownAddin(known.Rows[0]);
					// Add-ins with an empty GUID are left out, so only the four named add-ins are
					// listed.
					return tree.GetTreeNode("/Flux/Tests/Fresh").BuildChildItem("s", null) + "|" + (tree.GetTreeNodeNoThrow("/Flux/Tests/Dup") == null) + "|"
						+ string.Join(",", tree.Addins.Cast<Addin>().Where(a => a.GUID != Guid.Empty).Select(a => a.Name).OrderBy(n => n)) + "|"
						+ string.Join(",", tree.UpdatableAddins.Cast<Addin>().Select(a => a.Name)) + "|" + (tree.GetAddin(k.GUID).Name == k.AddinName) + "|"
						+ tree.GetTreeDump().Cast<string>().Count(l => l.StartsWith("ADDIN: Fresh 2.0") || l.EndsWith("Fresh (PATH)") || l.StartsWith("String::String::"));
				});
				Assert.Equal("new|True|Example workflow,Fresh,Selsania Flux Core,Tests|Tests|True|3", result);
			}
			finally
			{
				// Runs even when an assertion fails, so a later test never starts with Fresh or
				// Dup on disk.
				File.Delete(fresh);
				File.Delete(dup);
			}
			// Waits up to 10 s again, until the deletion has rebuilt the tree without Fresh.
			Assert.True(_Host.Run(() =>
			{
				for (int i = 0; i < 100 && AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Tests/Fresh") != null; i++) Thread.Sleep(100);
				return AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Tests/Fresh") == null;
			}));
		}
	}
}
