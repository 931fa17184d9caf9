/*
 * Checks how public requests reach published CMS nodes and how the workflow forms show and edit a
 * submitted version. Nodes are created and published inside the host; requests then arrive through
 * the test host with a chosen Host header or signed-in user, and cleanup runs before the asserts.
 * Each test builds under its own random root node, so deleting that root removes everything it
 * made.
 */
using System;
using System.Linq;
using System.Web;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.CMS.Mappings;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class CmsRewritingTests
	{
		private readonly FluxHost _Host;
		public CmsRewritingTests(FluxHost host) { _Host = host; }

		private static int New(int parent, string name, string data = "")
		{
			// Saves as user 1 and publishes at once, so the node is live for public requests;
			// returns the node's ID.
			ContentObject o = new ContentObject("page", parent, 1) { NodeName = name, NodeTitle = name + " title", XMLData = data };
			int id = new ContentManager(true).Save(o, 1).PK_ID;
			new ContentManager(true).PublishVersion(id, 1);
			return id;
		}

		private static string Query(string key) { return HttpContext.Current.Request.QueryString[key]; }

		[Fact]
		public void MappedHostServesItsHomeAndNodesByPathThenByIdThroughTheTemplate()
		{
			string[] d = _Host.Run(() =>
			{
				int root = New(-1, "r" + Guid.NewGuid().ToString("N"));
				int home = New(root, "Home"), about = New(home, "About", "About body");
				New(home, about.ToString()); // a path whose last name is another node's id: the path wins
				string domain = Guid.NewGuid().ToString("N") + ".example";
				// This mapping is what lets requests with the random Host header find root and
				// home; unmapped.example has no mapping and expects 404.
				int map = new DomainMappings().Save(new DomainMapping { Domain = domain, FK_Homepage = home, FK_Rootpage = root });
				return new[] { domain, root.ToString(), map.ToString(), home.ToString(), about.ToString() };
			});
			// After the query come no signed-in user, no post body, then the Host header the
			// request uses.
			PageResult homePage = _Host.Page("default.aspx", "", null, null, d[0]);
			PageResult byPath = _Host.Page("Home/About.aspx", "", null, null, d[0]);
			// A page named by home's numeric ID serves home.
			PageResult byId = _Host.Page(d[3] + ".aspx", "", null, null, d[0]);
			PageResult numberedName = _Host.Page("Home/" + d[4] + ".aspx", "", null, null, d[0]);
			PageResult unmapped = _Host.Page("Home/About.aspx", "", null, null, "unmapped.example");
			// Deleting the root also removes its descendants, as
			// MoveAndRenameRewriteDescendantPathsAndDeleteIsRecursive checks; the mapping is
			// deleted on its own.
			_Host.Run(() => { new DomainMappings().DeleteByID(int.Parse(Query("map"))); return new ContentManager(true).Delete(int.Parse(Query("root"))); }, "default.aspx", "root=" + d[1] + "&map=" + d[2]);
			Assert.Contains("<h1>Home title</h1>", homePage.Body);
			Assert.Equal(200, byPath.Status);
			Assert.Contains("<h1>About title</h1>", byPath.Body);
			Assert.Contains("About body", byPath.Body);
			Assert.Contains("<h1>Home title</h1>", byId.Body);
			Assert.Contains("<h1>" + d[4] + " title</h1>", numberedName.Body);
			Assert.Equal(404, unmapped.Status);
		}

		[Fact]
		public void WorkflowFormsShowAndSaveTheVersionSubmittedForApproval()
		{
			string[] d = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int id = New(-1, "w" + Guid.NewGuid().ToString("N"), "Live body");
				cm.CheckOut(id, 1);
				ContentObject o = cm.AdxGetByID(id);
				// The live version keeps Live body while the checked-out copy is saved as
				// Submitted body, so forms that show Submitted body read the submitted version,
				// not the published one.
				o.XMLData = "Submitted body";
				cm.Save(o, 1);
				int def = new Definitions().Save(new Definition { HandlerCodeID = Constants.CMSWorkflowID, DefName = Guid.NewGuid().ToString("N") });
				// One review process with one tasking, so submitting creates exactly the one task
				// that Single expects.
				int p = new Processes().Save(new Process { FK_DefinitionID = def, ProcessName = "Review", ProcessType = WorkflowProcessType.PROCESS_NORMAL, Rank = 1 });
				new Taskings().Save(new Tasking { FK_ProcessID = p, TaskCaption = "Review the page", CSV_OperatorID = "1" });
				cm.SubmitForApproval(id, def, 1);
				Task t = new Tasks().GetNonSystemTasksFor(Constants.CMSWorkflowID, id).Single();
				WorkflowEngine en = new WorkflowEngine(Constants.CMSWorkflowID);
				return new[] { en.GetViewURL(t), en.GetEditURL(t), "id=" + id + "&def=" + def };
			});
			// The URLs come back as ~/path?query; dropping the first two characters and splitting
			// on ? gives the path and query that Page takes.
			string[] view = d[0].Substring(2).Split('?'), edit = d[1].Substring(2).Split('?');
			PageResult shown = _Host.Page(view[0], view[1], "admin@flux.local");
			PageResult form = _Host.Page(edit[0], edit[1], "admin@flux.local");
			_Host.Page(edit[0], edit[1], "admin@flux.local", form.PostBack("NodeTitle", "Edited title", "Body", "Edited body", "btnUpdate", "Save"));
			string after = _Host.Run(() =>
			{
				ContentObject o = new ContentManager(true).AdxGetByID(int.Parse(Query("id")));
				new ContentManager(true).Delete(o.PK_ID);
				new Definitions().DeleteByID(int.Parse(Query("def")));
				return o.NodeTitle + "|" + o.XMLData + "|" + o.WorkflowStatus;
			}, "default.aspx", d[2]);
			Assert.Equal("cms/WFViewForm.aspx", view[0]);
			Assert.Contains("Submitted body", shown.Body);
			Assert.Contains("Review the page", shown.Body);
			Assert.Contains("Submitted body", form.Body);
			// After saving through the workflow edit form the node stays AWAITINGAPPROVAL, so that
			// save neither checks it in nor publishes it.
			Assert.Equal("Edited title|Edited body|AWAITINGAPPROVAL", after);
		}

		[Fact]
		public void EmptyNodeNamesAreRefused()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int id = New(-1, "e" + Guid.NewGuid().ToString("N"));
				string r = "";
				// A child saved with no NodeName, and a rename to an empty name, must both throw,
				// leaving no child and the root's name unchanged.
				try { cm.Save(new ContentObject("page", id, 1) { NodeTitle = "t" }, 1); r += "saved"; } catch (Exception) { r += "refused"; }
				try { cm.SetNodeName(id, ""); r += ",renamed"; } catch (Exception) { r += ",refused"; }
				r += "," + cm.AdxGetByParentID(id, ContentObjectSortOrder.RANK, Selsania.Flux.Core.Data.DataSortDirection.ASCENDING).Length + "," + (cm.AdxGetByID(id).NodeName != "");
				cm.Delete(id);
				return r;
			});
			Assert.Equal("refused,refused,0,True", result);
		}
	}
}
