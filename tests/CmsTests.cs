/*
 * Exercises ContentManager and related CMS services directly in the test host, without pages. It
 * covers the node lifecycle, versions, publishing with and without workflow, ranks, moves and
 * renames, rollback of failed changes, embargoes, content types, taxonomy and domain mappings.
 * Each test joins its observations into a pipe-separated string, compares it with one expected
 * value and deletes what it made. Unique gives random names, so runs don't collide with nodes left
 * in the shared database.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.CMS.DataTaxonomy;
using Selsania.Flux.Core.Systems.CMS.Mappings;
using Selsania.Flux.Core.Systems.CMS.TemplateGallery;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class CmsTests
	{
		private readonly FluxHost _Host;
		public CmsTests(FluxHost host) { _Host = host; }

		/// <summary>
		/// t followed by the first 12 hex digits of a new GUID.
		/// </summary>
		private static string Unique() { return "t" + Guid.NewGuid().ToString("N").Substring(0, 12); }

		private static ContentObject New(string type, int parent, string name, int owner = 1)
		{
			ContentObject o = new ContentObject(type, parent, owner) { NodeName = name, NodeTitle = name };
			// The returned node is checked out to owner, as NodesAreCreatedEditedCheckedInAndFound
			// asserts.
			return new ContentManager(true).Save(o, owner);
		}

		private static string Children(int parent)
		{
			return string.Join(",", new ContentManager(true).AdxGetByParentID(parent, ContentObjectSortOrder.RANK, DataSortDirection.ASCENDING).Select(c => c.NodeName));
		}

		[Fact]
		public void NodesAreCreatedEditedCheckedInAndFound()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				// A random owner makes AdxGetCheckoutsFor count only this test's nodes: root and
				// child give 2.
				int owner = new Random().Next(1000000, int.MaxValue);
				string name = Unique();
				ContentObject root = New("page", -1, name, owner);
				ContentObject child = New("page", root.PK_ID, "Child", owner);
				child.NodeTitle = "Edited";
				child = cm.Save(child, owner);
				// NodePath is the path of the node's parents with a trailing slash, not including
				// its own name: the child of root name reads /name/.
				string before = (child.NodePath == "/" + name + "/") + "|" + child.WorkflowStatus + "|" + (child.FK_CheckedOutTo == owner) + "|" + cm.AdxGetCheckoutsFor(owner).Length;
				cm.CheckIn(child.PK_ID, owner, "done");
				// Path lookup ignores case: an upper-cased root name and child for Child still
				// find the node.
				ContentObject c = cm.AdxGetByPath(-1, "/" + name.ToUpper() + "/child");
				// After check-in the node has one version titled Edited, version 2 is null, a
				// missing path gives null, and the helper returns the title by ID.
				string after = c.NodeTitle + "|" + c.WorkflowStatus + "|" + cm.AdxGetCheckoutsFor(owner).Length + "|" + cm.AdxGetAllVersionsFor(c.PK_ID).Length
					+ "|" + Children(root.PK_ID) + "|" + cm.AdxGetByIDAndVersion(c.PK_ID, 1).NodeTitle + "|" + (cm.AdxGetByIDAndVersion(c.PK_ID, 2) == null)
					+ "|" + (cm.AdxGetByPath(-1, "/" + name + "/nothing") == null) + "|" + new ContentManagerHelper().GetNodeTitle(c.PK_ID);
				cm.Delete(root.PK_ID);
				return before + "|" + after;
			});
			Assert.Equal("True|CHECKEDOUT|True|2|Edited|CHECKEDIN|1|1|Child|Edited|True|True|Edited", result);
		}

		[Fact]
		public void SubmittingWithoutWorkflowPublishesAndRollbackCopiesAnOldVersion()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int id = New("page", -1, Unique()).PK_ID;
				ContentObject w = cm.AdxGetByID(id);
				w.NodeTitle = "One";
				cm.Save(w, 1);
				// Workflow -1 publishes at once (PUBLISHED, live title One); checking out and
				// saving Two makes version 2 while the live title stays One.
				cm.SubmitForApproval(id, -1, 1);
				string a = cm.AdxGetByID(id).WorkflowStatus + "," + ContentQuery.GetByID(id).NodeTitle;
				cm.CheckOut(id, 1);
				w = cm.AdxGetByID(id);
				w.NodeTitle = "Two";
				w = cm.Save(w, 1);
				string b = w.WorkflowStatus + "," + ContentQuery.GetByID(id).NodeTitle + "," + cm.AdxGetAllVersionsFor(id).Length;
				cm.SubmitForApproval(id, -1, 1);
				// Submitting publishes Two; rolling back to version 1 then adds version 3 with
				// title One, checked in, while the live title stays Two.
				cm.RollbackTo(id, 1, 1);
				w = cm.AdxGetByID(id);
				string c = w.NodeTitle + "," + w.WorkflowStatus + "," + ContentQuery.GetByID(id).NodeTitle + "," + cm.AdxGetAllVersionsFor(id).Length;
				cm.Delete(id);
				return a + "|" + b + "|" + c;
			});
			Assert.Equal("PUBLISHED,One|CHECKEDOUT,One,2|One,CHECKEDIN,Two,3", result);
		}

		[Fact]
		public void SubmittingWithAWorkflowWaitsUntilTheContentManagementHandlerPublishes()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int owner = new Random().Next(1000000, int.MaxValue);
				ContentObject n = New("page", -1, Unique(), owner);
				int d = new Definitions().Save(new Definition { HandlerCodeID = "ContentManagement", DefName = Unique() });
				int p1 = new Processes().Save(new Process { FK_DefinitionID = d, ProcessName = "Review", ProcessType = WorkflowProcessType.PROCESS_NORMAL, Rank = 1 });
				int p2 = new Processes().Save(new Process { FK_DefinitionID = d, ProcessName = "Publish", ProcessType = WorkflowProcessType.PROCESS_NORMAL, Rank = 2 });
				new Taskings().Save(new Tasking { FK_ProcessID = p1, TaskCaption = "Review", CSV_OperatorID = owner.ToString() });
				// Process 2 starts with method Publish; process 1 only gives owner a Review task,
				// so submitting leaves the node waiting and not live.
				new ProcessStarts().Save(new ProcessStart { FK_ProcessID = p2, Rank = 1, Method = "Publish" });
				cm.SubmitForApproval(n.PK_ID, d, owner);
				WorkflowEngine en = new WorkflowEngine("ContentManagement");
				Task t = new Tasks().GetNonSystemTasksFor("ContentManagement", n.PK_ID).Single();
				string waiting = cm.AdxGetByID(n.PK_ID).WorkflowStatus + "," + (cm.AdxGetWaitingSubmissionFor(owner).Single().PK_ID == n.PK_ID) + "," + (ContentQuery.GetByID(n.PK_ID) == null)
					+ "|" + en.GetEditURL(t).Replace("ID=" + n.PK_ID + "&TaskID=" + t.PK_ID, "ID=N&TaskID=T") + "|" + en.ProcessDictionaryField("[/NodePath/]", n.PK_ID).Equals("/" + n.NodeName);
				// Invoking process 2 directly runs Publish: the node becomes PUBLISHED and live,
				// and is no longer waiting; after cleanup no tasks remain for it.
				en.InvokeProcess(p2, n.PK_ID, n.NodeTitle);
				string published = cm.AdxGetByID(n.PK_ID).WorkflowStatus + "," + cm.AdxGetWaitingSubmissionFor(owner).Length + "," + (ContentQuery.GetByID(n.PK_ID) != null);
				cm.Delete(n.PK_ID);
				new Definitions().DeleteByID(d);
				return waiting + "|" + published + "|" + new Tasks().GetNonSystemTasksFor("ContentManagement", n.PK_ID).Length;
			});
			Assert.Equal("AWAITINGAPPROVAL,True,True|~/cms/WFEditForm.aspx?ID=N&TaskID=T|True|PUBLISHED,0,True|0", result);
		}

		[Fact]
		public void PublishingKeepsTheTypeOrAddinVersionLimit()
		{
			int[] counts = _Host.Run(() => new[] { "page", "folder" }.Select(t =>
			{
				ContentManager cm = new ContentManager(true);
				int id = New(t, -1, Unique()).PK_ID;
				// Seven checkout and publish cycles for each type; the expected counts are 3 for
				// page and 5 for folder, although the folder type reports LimitVersions -1 in
				// ContentTypesComeFromTheSettingsTypesFolder.
				for (int i = 0; i < 7; i++)
				{
					cm.CheckOut(id, 1);
					cm.PublishVersion(id, 1);
				}
				int n = cm.AdxGetAllVersionsFor(id).Length;
				cm.Delete(id);
				return n;
			}).ToArray());
			Assert.Equal(new[] { 3, 5 }, counts);
		}

		[Fact]
		public void RankUpAndDownSwapNeighboursAndStopAtTheEnds()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int root = New("page", -1, Unique()).PK_ID;
				int a = New("page", root, "a").PK_ID, b = New("page", root, "b").PK_ID, c = New("page", root, "c").PK_ID;
				// Starting from a,b,c: moving a down gives b,a,c and moving c up gives b,c,a; then
				// b is already first and a already last, so both calls leave b,c,a unchanged.
				cm.RankDown(a);
				string r = Children(root);
				cm.RankUp(c);
				r += "|" + Children(root);
				cm.RankUp(b);
				cm.RankDown(a);
				r += "|" + Children(root);
				cm.Delete(root);
				return r;
			});
			Assert.Equal("b,a,c|b,c,a|b,c,a", result);
		}

		[Fact]
		public void MoveAndRenameRewriteDescendantPathsAndDeleteIsRecursive()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				string n1 = Unique(), n2 = Unique();
				int r1 = New("page", -1, n1).PK_ID, r2 = New("page", -1, n2).PK_ID;
				int a = New("page", r1, "a").PK_ID, b = New("page", a, "b").PK_ID, c = New("page", b, "c").PK_ID;
				// After a moves under r2, c's path becomes /R2/a/b/, r1 has no children and r2 has
				// a.
				cm.MoveParent(a, r2);
				string moved = cm.AdxGetByID(c).NodePath + "," + Children(r1) + "," + Children(r2);
				// Renaming a to x rewrites the stored paths of b and c, and a path with no leading
				// slash still finds c.
				bool renamed = cm.SetNodeName(a, "x");
				string paths = cm.AdxGetByID(b).NodePath + "," + cm.AdxGetByID(c).NodePath + "," + (cm.AdxGetByPath(-1, n2 + "/x/b/c").PK_ID == c);
				bool deleted = cm.Delete(r2) && cm.Delete(r1);
				// GetNodeTitle answers Invalid Selection for every ID deleted with r2, so the
				// delete reached each descendant.
				string gone = string.Join(",", new[] { r2, a, b, c }.Select(i => new ContentManagerHelper().GetNodeTitle(i)));
				// The random name n2 is replaced with R2 so the expected string is fixed.
				return (moved + "|" + renamed + "|" + paths + "|" + deleted + "|" + gone).Replace(n2, "R2");
			});
			Assert.Equal("/R2/a/b/,,a|True|/R2/x/,/R2/x/b/,True|True|Invalid Selection,Invalid Selection,Invalid Selection,Invalid Selection", result);
		}

		[Fact]
		public void FailedChangesRollBackAndLeaveNothingHalfDone()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int root = New("page", -1, Unique()).PK_ID;
				int a = New("page", root, "a").PK_ID, b = New("page", root, "b").PK_ID, c = New("page", b, "c").PK_ID;
				string dup;
				// Sibling names are unique ignoring case, so A beside a throws.
				try { New("page", root, "A"); dup = "saved"; }
				catch (Exception) { dup = "threw"; }
				// Renaming b to a clashing name returns false instead of throwing.
				bool renamed = cm.SetNodeName(b, "a");
				string move;
				// Moving b under its own child c throws.
				try { cm.MoveParent(b, c); move = "moved"; }
				catch (Exception) { move = "threw"; }
				// Afterwards the children are still a,b, c still sits under b, and a new save
				// succeeds, so the failed changes left no partial state.
				string after = Children(root) + "," + cm.AdxGetByID(c).NodePath.EndsWith("/b/") + "," + (New("page", root, "d").PK_ID > 0);
				cm.Delete(root);
				return dup + "|" + renamed + "|" + move + "|" + after;
			});
			Assert.Equal("threw|False|threw|a,b,True,True", result);
		}

		[Fact]
		public void EmbargoDatesDecideWhatIsLiveAndWhatHasExpired()
		{
			string result = _Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int[] ids = new int[3];
				for (int i = 0; i < 3; i++)
				{
					// Node 0 has no embargo, node 1 starts tomorrow and node 2 ended yesterday;
					// the expected results are live only for node 0 and expired only for node 2.
					ContentObject o = new ContentObject("page", -1, 1) { NodeName = Unique(), HasEmbargoStart = i == 1, PublishStartDT = DateTime.Now.AddDays(1), HasEmbargoEnd = i == 2, PublishUntilDT = DateTime.Now.AddDays(-1) };
					ids[i] = cm.Save(o, 1).PK_ID;
					cm.PublishVersion(ids[i], 1);
				}
				int[] expired = cm.AdxGetExpiredNodes().Select(e => e.PK_ID).ToArray();
				string r = string.Join(",", ids.Select(i => (ContentQuery.GetByID(i) != null) + "/" + expired.Contains(i)));
				foreach (int i in ids) cm.Delete(i);
				return r;
			});
			Assert.Equal("True/False,False/False,False/True", result);
		}

		[Fact]
		public void ContentTypesComeFromTheSettingsTypesFolder()
		{
			string result = _Host.Run(() =>
			{
				ContentTypes types = ContentTypes.Types;
				ContentType page = types.GetByTypeID("page"), folder = types.GetByTypeID("folder");
				// Expected: only page may be added at the root, page can hold page but not folder,
				// folder allows page, page has a template and folder none, version limits 3 and
				// -1, and an unknown type gives null.
				return string.Join(",", types.GetAddToRoot().Select(t => t.TypeID)) + "|" + page.CanContain("page") + "," + page.CanContain("folder")
					+ "|" + string.Join(",", folder.GetAllowedChildren().Select(t => t.TypeID)) + "|" + page.Fields["Template"] + "|" + folder.Fields["Template"]
					+ "|" + page.EditForm + "|" + page.LimitVersions + "," + folder.LimitVersions + "|" + (types.GetByTypeID("none") == null);
			});
			Assert.Equal("page|True,False|page|~/cms/Template.aspx||~/cms/EditForm.aspx|3,-1|True", result);
		}

		[Fact]
		public void TaxonomyTreeIsWalkedAndContentCategoriesAreStoredOnce()
		{
			string result = _Host.Run(() =>
			{
				string top = Unique();
				using (SqlConnection conn = new SqlConnection(FluxConfig.MainDSN))
				{
					conn.Open();
					// Inserts a random top category and its children Europe and Asia; the second
					// insert finds the parent's pk_id by name.
					new SqlCommand("INSERT INTO coreCmsTaxonomy (fk_parentid, name) VALUES (-1, '" + top + "'); INSERT INTO coreCmsTaxonomy (fk_parentid, name) SELECT pk_id, v.n FROM coreCmsTaxonomy, (VALUES ('Europe'), ('Asia')) v(n) WHERE name = '" + top + "'", conn).ExecuteNonQuery();
				}
				DataTaxonomyTree tree = new DataTaxonomyTree();
				// Category paths ignore case and take an optional leading slash.
				DataTaxonomyNode europe = tree.GetPath("/" + top + "/europe"), asia = tree.GetPath(top + "/Asia");
				ContentObject o = new ContentObject("page", -1, 1) { NodeName = Unique() };
				// Europe is added twice, yet after the save the categories read A,E, so each
				// category is stored once.
				o.DataTaxonomyCategories.AddRange(new[] { europe.PK_ID, asia.PK_ID, europe.PK_ID });
				o = new ContentManager(true).Save(o, 1);
				string r = (europe.Parent.Name == top) + "|" + tree.GetByID(asia.PK_ID).Name + "|" + string.Join(",", tree.GetForParentID(europe.FK_ParentID).Select(n => n.Name))
					+ "|" + string.Join(",", o.DataTaxonomyCategories.Select(i => i == europe.PK_ID ? "E" : i == asia.PK_ID ? "A" : "?").OrderBy(s => s)) + "|" + (tree.GetPath(top + "/none") == null);
				new ContentManager(true).Delete(o.PK_ID);
				using (SqlConnection conn = new SqlConnection(FluxConfig.MainDSN))
				{
					conn.Open();
					// Removes the top and both children by ID after the node is deleted.
					new SqlCommand("DELETE FROM coreCmsTaxonomy WHERE pk_id IN (" + europe.FK_ParentID + "," + europe.PK_ID + "," + asia.PK_ID + ")", conn).ExecuteNonQuery();
				}
				return r;
			});
			Assert.Equal("True|Asia|Asia,Europe|A,E|True", result);
		}

		[Fact]
		public void DomainMappingsAreSavedFoundDeletedAndServeOnlyLivePages()
		{
			string result = _Host.Run(() =>
			{
				string domain = Unique() + ".example", name = Unique();
				ContentObject home = New("page", -1, name);
				DomainMappings maps = new DomainMappings();
				int id = maps.Save(new DomainMapping { Domain = domain, FK_Homepage = home.PK_ID, FK_Rootpage = home.PK_ID });
				// Domain lookup ignores case: the upper-cased domain finds the mapping.
				DomainMapping m = maps.GetByDomain(domain.ToUpper());
				string a = (m.PK_ID == id) + "," + (m.Homepage_Live == null) + "," + (m.HomePath == "/" + name);
				new ContentManager(true).PublishVersion(home.PK_ID, 1);
				// The same m read before and after publishing gives null then the node, so
				// Homepage_Live and Rootpage_Live reflect the live state when read.
				string b = (m.Homepage_Live.PK_ID == home.PK_ID) + "," + (m.Rootpage_Live.PK_ID == home.PK_ID);
				m.FK_Rootpage = -1;
				// Saving an existing mapping returns its ID; with root -1 the root path reads Not
				// set and there is no live root page.
				string c = (maps.Save(m) == id) + "," + maps.GetByID(id).RootPath + "," + (maps.GetByID(id).Rootpage_Live == null);
				maps.DeleteByID(id);
				new ContentManager(true).Delete(home.PK_ID);
				return a + "|" + b + "|" + c + "|" + (maps.GetByDomain(domain) == null);
			});
			Assert.Equal("True,True,True|True,True|True,Not set,True|True", result);
		}
	}
}
