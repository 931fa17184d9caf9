using System;
using System.Linq;
using System.Xml;
using Selsania.Flux.Core.Codons.SimpleCodons;
using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;
using Selsania.Flux.Core.Systems.Asset;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class AddinTests
	{
		private readonly FluxHost _Host;
		public AddinTests(FluxHost host) { _Host = host; }

		[Fact]
		public void AddinTreeLoadsTheWebApplicationsAddinFiles()
		{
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
			Assert.Throws<Exception>(() => new CodonBuilder(typeof(AddinTests).AssemblyQualifiedName));
			Assert.Throws<Exception>(() => new CodonBuilder("No.Such.Type"));
		}
	}
}
