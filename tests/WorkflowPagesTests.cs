/*
 * Drives the example workflow's forms (viewing an entry, editing it and adding a history note)
 * through the host as the administrator. Routed sets up a definition whose process hands a new
 * entry to the administrator with three exit paths. The page tests then take an exit and check the
 * result with Outcome, which reads the entry id from the query string given to _Host.Run and
 * deletes what Routed made. The definition, process and tasking helpers come from WorkflowTests.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Example.Workflow.Objects;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class WorkflowPagesTests
	{
		private readonly FluxHost _Host;
		public WorkflowPagesTests(FluxHost host) { _Host = host; }

		private const string Forms = "extensions/exampleworkflow/Forms/";
		/// <summary>
		/// Throws if the key is missing or not an integer, so callers pass the id in the query of
		/// _Host.Run.
		/// </summary>
		private static int Q(string key) { return int.Parse(HttpContext.Current.Request.QueryString[key]); }

		private static int NewPath(int tasking, string caption, string ui, string groups)
		{
			TaskExitPath ep = new TaskExitPath { FK_TaskingID = tasking, Caption = caption, uiTaskMethod = ui, CSV_AllowedGroups = groups };
			// The path is saved before AddAction, because adding an action needs the path's id.
			new TaskExitPaths().Save(ep);
			ep.AddAction("SetStateValid");
			return ep.PK_ID;
		}

		// An entry routed to admin: { entry, task, plain exit for group 1, UI exit for everyone } (a third exit is for an unknown group)
		private static int[] Routed()
		{
			int d = WorkflowTests.NewDefinition();
			int t = WorkflowTests.NewTasking(WorkflowTests.NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), "1", "", "").PK_ID;
			// Only the first two ids are returned. The third path, for an unknown group, exists to
			// check that it stays hidden.
			int[] paths = { NewPath(t, "Approve", "", "1"), NewPath(t, "Add note", "ApprovalHistory", ""), NewPath(t, "Hidden", "", "99999") };
			int id = new TelephoneBook().Save(new TelephoneBookEntry { Name = "Entry " + d, Tel = "555", Notes = "n", ApprovalHistory = "h1\n", FK_WorkflowDefinition = d });
			// The tasking names operator 1 and no groups, and Single requires exactly one
			// non-system task for the entry.
			new WorkflowEngine("ExampleWorkflow").BeginProcessing(d, id, "Entry");
			// Index 4 holds the definition id, which also appears in the entry's name.
			return new[] { id, new Tasks().GetNonSystemTasksFor("ExampleWorkflow", id).Single().PK_ID, paths[0], paths[1], d };
		}

		// The entry's state, history and open tasks; deletes the entry and its definition
		private static string Outcome()
		{
			TelephoneBookEntry e = new TelephoneBook().GetTelephoneBookByID(Q("ID"));
			string r = e.State + "|" + e.ApprovalHistory + "|" + new Tasks().GetNonSystemTasksFor("ExampleWorkflow", e.PK_ID).Length;
			new TelephoneBook().DeleteByID(e.PK_ID);
			new Definitions().DeleteByID(e.FK_WorkflowDefinition);
			return r;
		}

		[Fact]
		public void SendEmailConfigControlRoundTripsTheBagSendEmailReads()
		{
			string[] r = _Host.Run(() =>
			{
				IWorkflowHandlerMethodConfig cfg = new WorkflowEngine("ExampleWorkflow").GetConfigObjectForMethod("SendEmail");
				// The control is added before the bag is loaded, and Serialise then returns the
				// same XML.
				TemplateControl c = (TemplateControl)cfg.AddFormControls(new Page(), "ExampleWorkflow", -1, -1)[0];
				cfg.DeSerialise("<Config><ToEmail>[/SuperUserEmail/]</ToEmail><SubjectLine>S [/Name/]</SubjectLine><Body>B</Body></Config>");
				return new[] { (c is IWorkflowConfigControl) + "," + c.AppRelativeVirtualPath, cfg.Serialise() };
			});
			Assert.Equal("True,~/admin/Private/Config/Workflow/SendEmailConfig.ascx", r[0]);
			Assert.Equal("<Config><ToEmail>[/SuperUserEmail/]</ToEmail><SubjectLine>S [/Name/]</SubjectLine><Body>B</Body></Config>", r[1]);
		}

		[Fact]
		public void ViewFormHeaderShowsTheUsersExitPathsAndTakesAPlainOne()
		{
			int[] r = _Host.Run(() => Routed());
			string q = "ID=" + r[0] + "&TaskID=" + r[1];
			PageResult view = _Host.Page(Forms + "ui_WFViewForm.aspx", q, "admin@flux.local");
			Assert.Contains("Entry " + r[4], view.Body);
			// The UI exit renders as a link to the add-history form, carrying the task and exit
			// ids.
			Assert.Contains("ui_WFAddHistory.aspx?TaskID=" + r[1] + "&amp;ExitID=" + r[3] + "\">[Add note]", view.Body);
			Assert.DoesNotContain("[Hidden]", view.Body);
			// The plain exit renders as a post-back link, and its target is posted back to take
			// it.
			string target = Regex.Match(view.Body, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">\\[Approve\\]").Groups[1].Value;
			PageResult taken = _Host.Page(Forms + "ui_WFViewForm.aspx", q, "admin@flux.local", view.PostBack("__EVENTTARGET", target, "__EVENTARGUMENT", ""));
			// Taking the exit redirects. Afterwards the entry's state is 1 after the path's
			// SetStateValid action, its history is unchanged and no tasks are left.
			Assert.Equal(302, taken.Status);
			Assert.Equal("1|h1\n|0", _Host.Run(() => Outcome(), "default.aspx", q));
		}

		[Fact]
		public void EditFormSavesNameTelAndNotes()
		{
			int id = _Host.Run(() => new TelephoneBook().Save(new TelephoneBookEntry { Name = "Before", Tel = "1", Notes = "n" }));
			// TaskID -1 opens the edit form for an entry that is not in any workflow.
			PageResult edit = _Host.Page(Forms + "ui_WFEditForm.aspx", "ID=" + id + "&TaskID=-1", "admin@flux.local");
			Assert.Contains("value=\"Before\"", edit.Body);
			_Host.Page(Forms + "ui_WFEditForm.aspx", "ID=" + id + "&TaskID=-1", "admin@flux.local", edit.PostBack("Name", "After", "Tel", "0123", "Notes", "Called", "Save", "Save"));
			Assert.Equal("After,0123,Called", _Host.Run(() =>
			{
				TelephoneBookEntry e = new TelephoneBook().GetTelephoneBookByID(Q("ID"));
				new TelephoneBook().DeleteByID(e.PK_ID);
				return e.Name + "," + e.Tel + "," + e.Notes;
			}, "default.aspx", "ID=" + id));
		}

		[Fact]
		public void AddHistoryFormAppendsTheNoteAndTakesTheExitPath()
		{
			int[] r = _Host.Run(() => Routed());
			string q = "TaskID=" + r[1] + "&ExitID=" + r[3];
			PageResult form = _Host.Page(Forms + "ui_WFAddHistory.aspx", q, "admin@flux.local");
			_Host.Page(Forms + "ui_WFAddHistory.aspx", q, "admin@flux.local", form.PostBack("Note", "Checked", "Add", "Add note and continue"));
			// The note is appended as a new line, and taking the exit leaves state 1 and no open
			// tasks.
			Assert.Equal("1|h1\nChecked\n|0", _Host.Run(() => Outcome(), "default.aspx", "ID=" + r[0]));
		}
	}
}
