/*
 * Drives the CMS admin pages (add, edit, history and actions forms) through the test host as real
 * GET and postback requests, then checks the stored nodes through ContentManager. Each test makes
 * its own nodes with random names, reads back what it needs and deletes them, so tests sharing the
 * host and database don't see each other's data. Values reach the lambdas given to Run through the
 * query string passed with them, read back with Query.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Systems.Audit;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.CMS.DataTaxonomy;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class CmsPagesTests
	{
		private const string Admin = "admin@flux.local";
		private readonly FluxHost _Host;
		public CmsPagesTests(FluxHost host) { _Host = host; }

		/// <summary>
		/// Works only inside a Run or page request, where HttpContext.Current is set.
		/// </summary>
		private static string Query(string key) { return HttpContext.Current.Request.QueryString[key]; }

		/// <summary>A page node checked out to owner (admin when -1), as the add form leaves it.</summary>
		private string NewNode(int owner = -1)
		{
			// Returns the new node's ID as text, which callers pass straight into page query
			// strings.
			return _Host.Run(() =>
			{
				int o = int.Parse(Query("owner"));
				// An owner of -1 means admin, looked up by e-mail inside the request; any other
				// value, such as the random ID in OnlyTheOwnerOfACheckedOutNodeSavesIt, checks the
				// node out to that user.
				if (o == -1) o = new AdministrationUsers().GetUserByEmail(Admin).PK_ID;
				ContentObject n = new ContentObject("page", -1, o) { NodeName = "p" + Guid.NewGuid().ToString("N"), NodeTitle = "Old", XMLData = "Old body" };
				// Saving leaves the node checked out to o, and the tests rely on this first
				// version having title Old and body Old body.
				return new ContentManager(true).Save(n, o).PK_ID.ToString();
			}, "default.aspx", "owner=" + owner);
		}

		/// <summary>The node's title and status, embargo, categories; the node is deleted.</summary>
		private string[] NodeAndDelete(string id)
		{
			return _Host.Run(() =>
			{
				// The node is read before it is deleted, so the result is its last saved state and
				// the node is gone whatever the caller asserts next.
				ContentObject o = new ContentManager(true).AdxGetByID(int.Parse(Query("id")));
				new ContentManager(true).Delete(o.PK_ID);
				// Index 0 holds title and workflow status; index 1 holds both embargo flags, both
				// dates to the minute and the expiry action with its target; index 2 holds the
				// category IDs sorted, so their saved order does not matter.
				return new[] { o.NodeTitle + "|" + o.WorkflowStatus, o.HasEmbargoStart + "|" + o.PublishStartDT.ToString("yyyy-MM-dd HH:mm") + "|" + o.HasEmbargoEnd + "|"
					+ o.PublishUntilDT.ToString("yyyy-MM-dd HH:mm") + "|" + o.ExpiryActionID + "|" + o.ExpiryActionDataID, string.Join(",", o.DataTaxonomyCategories.OrderBy(c => c)) };
			}, "default.aspx", "id=" + id);
		}

		private void Delete(string id)
		{
			_Host.Run(() => new ContentManager(true).Delete(int.Parse(Query("id"))), "default.aspx", "id=" + id);
		}

		/// <summary>
		/// Runs raw SQL on the main database and returns the affected row count; these tests use it
		/// to insert and remove taxonomy rows directly.
		/// </summary>
		private static int Sql(string sql)
		{
			using (SqlConnection conn = new SqlConnection(FluxConfig.MainDSN))
			{
				conn.Open();
				return new SqlCommand(sql, conn).ExecuteNonQuery();
			}
		}

		[Fact]
		public void AddFormCreatesTheNodeWithAnAudit()
		{
			string name = "a" + Guid.NewGuid().ToString("N");
			// The first GET supplies the page that PostBack builds the posted form from; the
			// second request posts it back as admin with the filled fields and the Save button.
			PageResult form = _Host.Page("cms/AddForm.aspx", "ParentID=-1", Admin);
			PageResult saved = _Host.Page("cms/AddForm.aspx", "ParentID=-1", Admin, form.PostBack("NodeTitle", name + " title", "NodeName", name, "Body", "Hello", "btnSave", "Save"));
			string result = _Host.Run(() =>
			{
				string n = Query("name");
				ContentObject o = new ContentManager(true).AdxGetByParentAndName(-1, n);
				// The last value counts Content Manager events under class Flux that mention the
				// node's name today, and the expected count is 1.
				string r = o.NodeTitle + "|" + o.XMLData + "|" + o.WorkflowStatus + "|" + (o.FK_CheckedOutTo == new AdministrationUsers().GetUserByEmail(Admin).PK_ID)
					+ "|" + new SystemEvents().SearchEvents(n, -1, SearchEventType.All, EventSeverity.Trace, "Flux", "Content Manager", DateTime.Today, DateTime.Today).Length;
				new ContentManager(true).Delete(o.PK_ID);
				return r;
			}, "default.aspx", "name=" + name);
			// A 302 to content.aspx ending in reload=true is the save path; a refused save
			// redirects without reload=true.
			Assert.Equal(302, saved.Status);
			Assert.EndsWith("content.aspx?selectID=-1&reload=true", saved.Location);
			Assert.Equal(name + " title|Hello|CHECKEDOUT|True|1", result);
		}

		[Fact]
		public void EditFormSavesAndTheActionPaneChecksInAndPublishes()
		{
			// Steps run in order: edit and save, check in from the actions pane, then submit with
			// workflow -1, which publishes without a workflow.
			string id = NewNode();
			PageResult form = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin);
			PageResult saved = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, form.PostBack("NodeTitle", "New", "Body", "New body", "btnSave", "Save"));
			PageResult actions = _Host.Page("cms/Actions.aspx", "ContentID=" + id, Admin);
			_Host.Page("cms/Actions.aspx", "ContentID=" + id, Admin, actions.PostBack("Notes", "done", "btnCheckIn", "Check in"));
			string checkedIn = _Host.Run(() => { ContentObject o = new ContentManager(true).AdxGetByID(int.Parse(Query("id"))); return o.NodeTitle + "|" + o.WorkflowStatus; }, "default.aspx", "id=" + id);
			// This postback reuses the actions page fetched before check-in.
			PageResult submitted = _Host.Page("cms/Actions.aspx", "ContentID=" + id, Admin, actions.PostBack("Workflow", "-1", "btnSubmit", "Submit"));
			// ContentQuery gives the live node, so New|New body shows the edit was published and
			// not only saved.
			string live = _Host.Run(() => { ContentObject o = ContentQuery.GetByID(int.Parse(Query("id"))); new ContentManager(true).Delete(o.PK_ID); return o.NodeTitle + "|" + o.XMLData; }, "default.aspx", "id=" + id);
			Assert.Contains("value=\"Old\"", form.Body);
			Assert.EndsWith("content.aspx?selectID=" + id + "&reload=true", saved.Location);
			Assert.Contains("New (CHECKEDOUT)", actions.Body);
			Assert.Equal("New|CHECKEDIN", checkedIn);
			Assert.EndsWith("content.aspx?selectID=" + id + "&reload=true", submitted.Location);
			Assert.Equal("New|New body", live);
		}

		[Fact]
		public void OnlyTheOwnerOfACheckedOutNodeSavesIt()
		{
			// A random high user ID owns the checkout, so admin is not the owner when it posts the
			// edit.
			string id = NewNode(new Random().Next(1000000, int.MaxValue));
			PageResult form = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin);
			PageResult refused = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, form.PostBack("NodeTitle", "Stolen", "btnSave", "Save"));
			string title = NodeAndDelete(id)[0];
			// The refusal redirects without reload=true, and the node keeps title Old and stays
			// checked out.
			Assert.EndsWith("content.aspx?selectID=" + id, refused.Location);
			Assert.Equal("Old|CHECKEDOUT", title);
		}

		[Fact]
		public void HistoryFormShowsAVersionAndListsAll()
		{
			string id = NewNode();
			// Submitting with workflow -1 publishes version 1 (Old); checking out and saving then
			// makes version 2 (Second), so the history page lists both with their statuses.
			_Host.Run(() =>
			{
				ContentManager cm = new ContentManager(true);
				int i = int.Parse(Query("id")), owner = new AdministrationUsers().GetUserByEmail(Admin).PK_ID;
				cm.SubmitForApproval(i, -1, owner);
				cm.CheckOut(i, owner);
				ContentObject o = cm.AdxGetByID(i);
				o.NodeTitle = "Second";
				return cm.Save(o, owner).PK_ID;
			}, "default.aspx", "id=" + id);
			PageResult page = _Host.Page("cms/HistoryForm.aspx", "ContentID=" + id + "&VersionID=1", Admin);
			Delete(id);
			Assert.Contains("<h1>Version 1: Old</h1>", page.Body);
			Assert.Contains("VersionID=1\">Version 1</a>: Old (PUBLISHED)", page.Body);
			Assert.Contains("VersionID=2\">Version 2</a>: Second (CHECKEDOUT)", page.Body);
		}

		[Fact]
		public void EmbargoSectionDatesAndItsExpiryContentLinkReachTheNode()
		{
			// The first postback only ticks HASSTART and HASEXPIRY; the page it returns is the one
			// the date and expiry fields are posted from.
			string id = NewNode(), target = NewNode();
			PageResult form = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin);
			string start = "Embargo$HASSTART", expiry = "Embargo$HASEXPIRY";
			PageResult dates = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, form.PostBack(start, "on", expiry, "on"));
			string[] filled = { start, "on", expiry, "on", "Embargo$PUBLISHFROM", "2030-01-02 03:04", "Embargo$PUBLISHUNTIL", "2031-05-06 07:08", "Embargo$EXPIRYACTION", "1", "btnSave", "Save" };
			// With an expiry action but no target node, the form stays on the page (200) with a
			// message; adding EXPIRYMOVELINK$value with target's ID saves it, and the action is
			// then stored as MOVETONODE with that ID.
			PageResult noLink = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, dates.PostBack(filled));
			PageResult saved = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, noLink.PostBack(filled.Concat(new[] { "Embargo$EXPIRYMOVELINK$value", target }).ToArray()));
			string embargo = NodeAndDelete(id)[1];
			Delete(target);
			Assert.Equal(200, noLink.Status);
			Assert.Contains("you must select which node to move the content to", noLink.Body);
			Assert.Equal(302, saved.Status);
			Assert.Equal("True|2030-01-02 03:04|True|2031-05-06 07:08|MOVETONODE|" + target, embargo);
		}

		[Fact]
		public void AssetFileUploadStoresTheFileUnderAssetsAndItsValidatorWantsAFile()
		{
			string id = NewNode(), file = "f" + Guid.NewGuid().ToString("N") + ".txt";
			PageResult form = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin);
			// Builds the multipart body by hand: each field of the ordinary postback becomes a
			// form-data part, then comes a file part named Attachment$fileupload whose content is
			// asset text.
			Func<string, PageResult> upload = name =>
			{
				string boundary = "----flux" + Guid.NewGuid().ToString("N");
				NameValueCollection fields = HttpUtility.ParseQueryString(form.PostBack("Attachment$currentmode", "upload", "btnAttach", "Add to body"));
				StringBuilder body = new StringBuilder();
				foreach (string k in fields)
					body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + k + "\"\r\n\r\n" + fields[k] + "\r\n");
				body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"Attachment$fileupload\"; filename=\"" + name + "\"\r\nContent-Type: text/plain\r\n\r\nasset text\r\n--" + boundary + "--\r\n");
				return _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, body.ToString(), "localhost", "multipart/form-data; boundary=" + boundary);
			};
			PageResult uploaded = upload(file);
			// Attaching with no file leaves the body text as it was.
			PageResult none = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, form.PostBack("btnAttach", "Add to body"));
			// The mixed-case .Aspx extension checks that a file the server would run as a page is
			// refused whatever its letter case.
			string page = Path.ChangeExtension(file, ".Aspx");
			PageResult refused = upload(page);
			Delete(id);
			Assert.Equal("asset text", File.ReadAllText(Path.Combine(_Host.AppPath, "assets", file)));
			Assert.Contains("value=\"~/assets/" + file + "\"", uploaded.Body);
			Assert.Contains("Old body\n/assets/" + file + "</textarea>", uploaded.Body);
			Assert.Contains("Old body</textarea>", none.Body);
			// a file the web server would run as a page is not stored, and nothing is added to the body
			Assert.False(File.Exists(Path.Combine(_Host.AppPath, "assets", page)));
			Assert.Contains("Old body</textarea>", refused.Body);
		}

		[Fact]
		public void DataTaxonomySelectionChecksAndSavesTheCategories()
		{
			string id = NewNode();
			string[] t = _Host.Run(() =>
			{
				DataTaxonomyTree tree = new DataTaxonomyTree();
				string top = "x" + Guid.NewGuid().ToString("N");
				// Inserts a random top category and two children named after it with e and a
				// suffixes; the second insert finds the parent's pk_id by name.
				Sql("INSERT INTO coreCmsTaxonomy (fk_parentid, name) VALUES (-1, '" + top + "'); INSERT INTO coreCmsTaxonomy (fk_parentid, name) SELECT pk_id, v.n FROM coreCmsTaxonomy, (VALUES ('" + top + "e'), ('" + top + "a')) v(n) WHERE name = '" + top + "'");
				ContentManager cm = new ContentManager(true);
				ContentObject o = cm.AdxGetByID(int.Parse(Query("id")));
				// Only the e child is saved on the node, so the form must render it checked and
				// the a child unchecked.
				o.DataTaxonomyCategories.Add(tree.GetPath(top + "/" + top + "e").PK_ID);
				cm.Save(o, o.FK_CheckedOutTo);
				return new[] { top, tree.GetPath(top).PK_ID.ToString(), tree.GetPath(top + "/" + top + "e").PK_ID.ToString(), tree.GetPath(top + "/" + top + "a").PK_ID.ToString() };
			}, "default.aspx", "id=" + id);
			PageResult form = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin);
			// The checkbox control names are taken from the rendered HTML: the e child must be
			// found checked and the a child unchecked.
			string europe = Regex.Match(form.Body, "name=\"(\\w+)\" type=\"checkbox\" checked=\"checked\" /><span[^>]*>" + t[0] + "e<").Groups[1].Value;
			string asia = Regex.Match(form.Body, "name=\"(\\w+)\" type=\"checkbox\" /><span[^>]*>" + t[0] + "a<").Groups[1].Value;
			// Posting only the a child as on drops the e child; the expected categories are the
			// top and the a child (t[1] and t[3]), so the top is stored alongside the ticked
			// child.
			PageResult saved = _Host.Page("cms/EditForm.aspx", "ContentID=" + id, Admin, form.PostBack(asia, "on", "btnSave", "Save"));
			string categories = NodeAndDelete(id)[2];
			// Cleanup passes the three category IDs through the query string, skipping the name in
			// t[0].
			_Host.Run(() => Sql("DELETE FROM coreCmsTaxonomy WHERE pk_id IN (" + Query("ids") + ")"), "default.aspx", "ids=" + string.Join(",", t.Skip(1)));
			Assert.NotEqual("", europe);
			Assert.Equal(302, saved.Status);
			Assert.Equal(t[1] + "," + t[3], categories);
		}

		[Fact]
		public void ASignedInUserWithoutCmsAccessIsRefusedTheCmsPages()
		{
			string id = NewNode();
			foreach (string page in new[] { "cms/AddForm.aspx", "cms/EditForm.aspx", "cms/HistoryForm.aspx", "cms/Actions.aspx" })
			{
				// This signed-in user must get 403 on every CMS page, and no response body may
				// contain the node's title Old.
				PageResult refused = _Host.Page(page, "ParentID=-1&ContentID=" + id + "&VersionID=1", "user@flux.local");
				Assert.Equal(403, refused.Status);
				Assert.DoesNotContain("Old", refused.Body);
			}
			Delete(id);
		}
	}
}
