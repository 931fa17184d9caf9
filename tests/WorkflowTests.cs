/*
 * Tests the workflow engine against the example handler: method discovery, timescale arithmetic,
 * display properties, saving and deleting definitions with their processes, taskings, exit paths,
 * actions and starts, rank ordering, and routing an entry through tasks, wait processes and exit
 * actions. Tests that need a definition build it with the internal helpers, which
 * WorkflowPagesTests also uses, and delete it at the end. The deletion test shows that this
 * removes every part beneath the definition. All database work runs inside _Host.Run.
 */
using System;
using System.Linq;
using System.Web.UI;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.BaseHandlers;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Core.Systems.Workflow.Info;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;
using Example.Workflow.Objects;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class WorkflowTests
	{
		private readonly FluxHost _Host;
		public WorkflowTests(FluxHost host) { _Host = host; }

		[Fact]
		public void EngineLoadsTheRegisteredHandlerAndDiscoversItsMethods()
		{
			string result = _Host.Run(() =>
			{
				WorkflowEngine engine = new WorkflowEngine("ExampleWorkflow");
				// Methods are sorted by name so discovery order does not matter. The taskable and
				// UI lists are kept in the order returned.
				string methods = string.Join(",", engine.GetWorkflowMethods().Cast<WorkflowMethodInfo>().Select(m => m.MethodName).OrderBy(m => m));
				string taskable = string.Join(",", engine.GetWorkflowTaskableMethods().Cast<WorkflowTaskableMethodInfo>().Select(m => m.MethodName));
				string ui = string.Join(",", engine.GetWorkflowUIMethods().Cast<WorkflowUIMethodInfo>().Select(m => m.FriendlyName));
				// SendSimpleEmail has a config object, while SetStateValid has none, so the engine
				// returns null for it.
				return methods + "|" + taskable + "|" + ui + "|" + engine.GetConfigObjectForMethod("SendSimpleEmail").GetType().Name
					+ "|" + (engine.GetConfigObjectForMethod("SetStateValid") == null);
			});
			Assert.Equal("DeleteRecord,GotoProcess,SendEmail,SendSimpleEmail,SetStateValid|TaskEveryone|Add Approval History Note|SimpleSendAnEmailConfig|True", result);
			// An engine for a handler code that is not registered fails in its constructor with
			// NullReferenceException.
			Assert.Throws<NullReferenceException>(() => _Host.Run<object>(() => new WorkflowEngine("NoSuchHandler")));
		}

		[Fact]
		public void GetNowPlusTimescaleAddsEachUnit()
		{
			double[] minutes = _Host.Run(() =>
			{
				WorkflowEngine engine = new WorkflowEngine("ExampleWorkflow");
				DateTime now = DateTime.Now;
				// Adds two of each unit and measures the result in minutes from a Now taken just
				// before.
				return new[] { WorkflowTimescale.MINUTE, WorkflowTimescale.HOUR, WorkflowTimescale.DAY, WorkflowTimescale.MONTH, WorkflowTimescale.YEAR }
					.Select(u => (engine.GetNowPlusTimescale(2, u) - now).TotalMinutes)
					.Concat(new[] { (engine.GetNowPlusTimescale(0, WorkflowTimescale.YEAR) - now).TotalMinutes }).ToArray();
			});
			// Months and years are checked against AddMonths and AddYears because their length in
			// minutes varies. The one-minute range on each side absorbs the time between the two
			// Now calls.
			double[] expected = { 2, 120, 2 * 1440, (DateTime.Now.AddMonths(2) - DateTime.Now).TotalMinutes, (DateTime.Now.AddYears(2) - DateTime.Now).TotalMinutes, 0 };
			for (int i = 0; i < expected.Length; i++)
				Assert.InRange(minutes[i], expected[i] - 1, expected[i] + 1);
		}

		[Fact]
		public void TaskingDisplaysStartAndDeadline()
		{
			Tasking t = new Tasking { ActivateTaskAt = 2, ActivateTaskAtUnit = WorkflowTimescale.DAY, DeadlineTaskAt = 5, DeadlineTaskAtUnit = WorkflowTimescale.HOUR };
			// CalcStart and CalcDeadline pair the number with its unit name.
			Assert.Equal("2 day(s)", t.CalcStart);
			Assert.Equal("5 hour(s)", t.CalcDeadline);
			t.DeadlineTaskAtUnit = WorkflowTimescale.MINUTE;
			t.DeadlineTaskAt = 100;
			// A deadline of 100 minutes is shown as "No deadline".
			Assert.Equal("No deadline", t.CalcDeadline);
			t.SystemTask = true;
			t.SystemExitAt = 30;
			// For a system task, CalcStart shows SystemExitAt; its unit is left unset here and
			// renders as minutes. The deadline stays "No deadline".
			Assert.Equal("30 minute(s)", t.CalcStart);
			Assert.Equal("No deadline", t.CalcDeadline);
		}

		internal static int NewDefinition()
		{
			// Returns the new definition's id, and the unique name keeps runs apart.
			return new Definitions().Save(new Definition { HandlerCodeID = "ExampleWorkflow", DefName = "Test " + Guid.NewGuid() });
		}

		internal static int NewProcess(int def, int rank, WorkflowProcessType type)
		{
			return new Processes().Save(new Process { FK_DefinitionID = def, ProcessName = "P" + rank, ProcessType = type, Rank = rank });
		}

		/// <summary>
		/// Taskings.Save fills in t.PK_ID, which callers read afterwards. SystemExitAt is always
		/// given in days.
		/// </summary>
		internal static Tasking NewTasking(int process, string ops, string groups, string method, bool system = false, int exitAt = 0)
		{
			Tasking t = new Tasking { FK_ProcessID = process, TaskCaption = "T", CSV_OperatorID = ops, CSV_GroupID = groups, GetUserMethod = method, SystemTask = system, SystemExitAt = exitAt, SystemExitAtUnit = WorkflowTimescale.DAY };
			new Taskings().Save(t);
			return t;
		}

		internal static TaskExitPath NewExitPath(int tasking, string ui, string groups, params string[] actions)
		{
			// The path is saved first because AddAction on an unsaved path throws, as the
			// CalcProperties test asserts. Actions then get ranks 1, 2 and so on in argument
			// order.
			TaskExitPath ep = new TaskExitPath { FK_TaskingID = tasking, Caption = "Go", uiTaskMethod = ui, CSV_AllowedGroups = groups };
			new TaskExitPaths().Save(ep);
			foreach (string a in actions) ep.AddAction(a);
			return ep;
		}

		[Fact]
		public void DefinitionIsSavedReadAndDeletedWithItsParts()
		{
			string result = _Host.Run(() =>
			{
				Definitions defs = new Definitions();
				Definition def = defs.GetByID(NewDefinition());
				def.DefName = "Renamed " + def.PK_ID;
				defs.Save(def);
				int p = NewProcess(def.PK_ID, 1, WorkflowProcessType.PROCESS_WAIT);
				Taskings tks = new Taskings();
				Tasking t = NewTasking(p, "1", "", "TaskEveryone");
				t.CSV_GroupID = "1"; t.ActivateTaskAt = 2; t.ActivateTaskAtUnit = WorkflowTimescale.HOUR; t.DeadlineTaskAt = 3; t.DeadlineTaskAtUnit = WorkflowTimescale.MONTH;
				tks.Save(t);
				TaskExitPath ep = NewExitPath(t.PK_ID, "ApprovalHistory", "1", "SetStateValid", "DeleteRecord");
				TaskExitPath ep2 = NewExitPath(t.PK_ID, "", "", "DeleteRecord");
				Tasking sys = NewTasking(p, "", "", "", true, 5);
				// CreateSystemExitPath adds a path captioned "System Exit Path" to the saved
				// system tasking. Its id is kept to check that it is deleted along with the
				// tasking.
				sys.CreateSystemExitPath();
				int sysPath = sys.ExitPaths[0].PK_ID;
				int ps = new ProcessStarts().Save(new ProcessStart { FK_ProcessID = p, Rank = 1, Method = "SetStateValid", PropertyBag = "<bag/>" });
				Tasking r = tks.GetTaskingByID(t.PK_ID);
				Process rp = new Processes().GetProcessByID(p);
				ProcessStart rs = new ProcessStarts().GetProcessStartByID(ps);
				// read checks each saved part: the renamed definition, exactly one definition with
				// this id for the handler, the process type and parent, the tasking's fields with
				// a start of 2 hours and a deadline of 3 months, both exit paths, the actions in
				// rank order, the process start, and the system tasking's start of 5 days.
				string read = defs.GetByID(def.PK_ID).DefName.StartsWith("Renamed") + "|" + defs.GetDefinitionsByHandlerID("ExampleWorkflow").Count(x => x.PK_ID == def.PK_ID)
					+ "|" + rp.ProcessType + "," + rp.ParentDefinition.PK_ID.Equals(def.PK_ID)
					+ "|" + r.CSV_OperatorID + "," + r.CSV_GroupID + "," + r.GetUserMethod + "," + r.SystemTask + "," + r.CalcStart + "," + r.CalcDeadline
					+ "|" + string.Join(",", r.ExitPaths.Select(x => x.Caption + ":" + x.uiTaskMethod + ":" + x.CSV_AllowedGroups))
					+ "|" + string.Join(",", new ExitActions().GetExitActionsForExitPathID(ep.PK_ID).Select(a => a.Rank + a.Method))
					+ "|" + rs.Method + rs.Rank + rs.PropertyBag + "|" + tks.GetTaskingByID(sys.PK_ID).CalcStart + "," + sys.ExitPaths[0].Caption;
				new TaskExitPaths().DeleteByID(ep2.PK_ID);
				tks.DeleteByID(sys.PK_ID);
				// Deleting an exit path removes its actions, and deleting a tasking removes its
				// exit path, leaving one tasking in the process.
				string partial = (new ExitActions().GetExitActionsForExitPathID(ep2.PK_ID).Length) + "," + (tks.GetTaskingByID(sys.PK_ID) == null) + "," + (new TaskExitPaths().GetTaskExitPathByID(sysPath) == null) + "," + tks.GetTaskingsByProcessID(p).Length;
				defs.DeleteByID(def.PK_ID);
				// Deleting the definition removes the process, tasking, exit path, actions and
				// starts beneath it.
				string gone = (defs.GetByID(def.PK_ID) == null) + "," + (new Processes().GetProcessByID(p) == null) + "," + (tks.GetTaskingByID(t.PK_ID) == null)
					+ "," + (new TaskExitPaths().GetTaskExitPathByID(ep.PK_ID) == null) + "," + new ExitActions().GetExitActionsForExitPathID(ep.PK_ID).Length + "," + new ProcessStarts().GetAllProcessStartForProcessID(p).Length;
				return read + "|" + partial + "|" + gone;
			});
			Assert.Equal("True|1|PROCESS_WAIT,True|1,1,TaskEveryone,False,2 hour(s),3 month(s)|Go:ApprovalHistory:1,Go::|1SetStateValid,2DeleteRecord|SetStateValid1<bag/>|5 day(s),System Exit Path"
				+ "|0,True,True,1|True,True,True,True,0,0", result);
		}

		[Fact]
		public void RanksOrderProcessesStartsAndActionsAndShuffleSwapsNeighbours()
		{
			string result = _Host.Run(() =>
			{
				int d = NewDefinition();
				int later = NewProcess(d, 2, WorkflowProcessType.PROCESS_NORMAL), first = NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL);
				ProcessStarts ps = new ProcessStarts();
				// On a process with no starts, the next rank is 1.
				int empty = ps.GetNextRank(first);
				// Each start takes the next rank, so M0, M1 and M2 get ranks 1, 2 and 3.
				int[] ids = Enumerable.Range(0, 3).Select(i => ps.Save(new ProcessStart { FK_ProcessID = first, Rank = ps.GetNextRank(first), Method = "M" + i })).ToArray();
				// ShuffleUp on M2 swaps it with M1, giving M0 1, M2 2, M1 3. ShuffleDown on M0
				// swaps it with M2, giving M2 1, M0 2, M1 3. The last two calls try to move a
				// start that is already at the top or bottom, and they change nothing.
				ps.ShuffleUp(ids[2]);
				ps.ShuffleDown(ids[0]);
				ps.ShuffleUp(ids[2]);
				ps.ShuffleDown(ids[1]);
				TaskExitPath ep = NewExitPath(NewTasking(first, "", "", "").PK_ID, "", "");
				int emptyAction = new ExitActions().GetNextRank(ep.PK_ID);
				// The actions take ranks 1 and 2, so the next rank is 3.
				ep.AddAction("A"); ep.AddAction("B");
				// The start process is the one with the lowest rank, even though it was saved
				// second and so has the larger id.
				string r = empty + "," + emptyAction + "|" + (new Processes().GetStartProcessForDefinitionID(d).PK_ID == first) + "," + (later > first)
					+ "|" + string.Join(",", ps.GetAllProcessStartForProcessID(first).Select(s => s.Method + s.Rank))
					+ "|" + string.Join(",", new ExitActions().GetExitActionsForExitPathID(ep.PK_ID).Select(a => a.Method + a.Rank)) + "," + new ExitActions().GetNextRank(ep.PK_ID);
				new Definitions().DeleteByID(d);
				return r;
			});
			Assert.Equal("1,1|True,False|M21,M02,M13|A1,B2,3", result);
		}

		[Fact]
		public void CalcPropertiesNameTheHandlersOperatorsGroupsMethodsAndDueDates()
		{
			string result = _Host.Run(() =>
			{
				int d = NewDefinition();
				int p = NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL);
				// Operator "x" and group 99999 match no one and are left out of CalcFor, and
				// TaskEveryone adds its own text.
				Tasking t = NewTasking(p, "1,x,2", "1,99999", "TaskEveryone");
				// Allowed groups "x,1,99999" name only group 1. A path whose only group is unknown
				// shows "Everyone", and with no UI method it shows "(none)".
				TaskExitPath ep = NewExitPath(t.PK_ID, "ApprovalHistory", "x,1,99999");
				TaskExitPath none = NewExitPath(t.PK_ID, "", "99999");
				Tasks tasks = new Tasks();
				int far = tasks.Save(new Task { HandlerCodeID = "ExampleWorkflow", FK_DefinitionID = d, FK_ProcessID = p, FK_TaskingID = t.PK_ID, FK_DataID = -d });
				// Without a due date, CalcDue shows green text. With a due date set, it shows that
				// date in red, day first, with a two-digit year and the time to the minute.
				int late = tasks.Save(new Task { HandlerCodeID = "ExampleWorkflow", FK_DefinitionID = d, FK_ProcessID = p, FK_TaskingID = t.PK_ID, FK_DataID = -d, DueDT = new DateTime(2001, 2, 3, 4, 5, 0) });
				// A tasking with no operators shows "No-one", and a system tasking shows "System"
				// even with operator 1.
				string r = t.CalcFor + "|" + NewTasking(p, "", "", "").CalcFor + "," + NewTasking(p, "1", "", "", true).CalcFor
					+ "|" + ep.CalcUITaskMethod + "," + ep.CalcCSV_AllowedGroups + "," + none.CalcUITaskMethod + "," + none.CalcCSV_AllowedGroups
					+ "|" + tasks.GetTasksByID(far).CalcDue + tasks.GetTasksByID(late).CalcDue;
				new Definitions().DeleteByID(d);
				return r;
			});
			Assert.Equal("Flux Administrator, Flux User, CMS Editors, Everyone on the system|No-one,System|Add Approval History Note,CMS Editors,(none),Everyone"
				+ "|<font color=green>No due date</font><font color=red>03-02-01 04:05</font>", result);
			// Assert.Throws needs the exact type, so both calls must throw a plain Exception when
			// the tasking or exit path was never saved.
			Assert.Throws<Exception>(() => _Host.Run<object>(() => { new Tasking().CreateSystemExitPath(); return null; }));
			Assert.Throws<Exception>(() => _Host.Run<object>(() => { new TaskExitPath().AddAction("DeleteRecord"); return null; }));
		}

		[Fact]
		public void EngineRoutesDataThroughTasksWaitProcessesStartsAndExitActions()
		{
			string result = _Host.Run(() =>
			{
				int d = NewDefinition();
				int p1 = NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), p2 = NewProcess(d, 2, WorkflowProcessType.PROCESS_WAIT);
				// sys expires at once because its exit time is 0 days, while later does not expire
				// for 2 days.
				Tasking a = NewTasking(p1, "1", "1", ""), b = NewTasking(p1, "", "", "TaskEveryone"), sys = NewTasking(p1, "", "", "", true, 0), later = NewTasking(p1, "", "", "", true, 2);
				NewTasking(p2, "2", "", "");
				TaskExitPath xa = NewExitPath(a.PK_ID, "", ""), xb = NewExitPath(b.PK_ID, "", "", "DeleteRecord");
				new ProcessStarts().Save(new ProcessStart { FK_ProcessID = p1, Rank = 1, Method = "SetStateValid" });
				TelephoneBook book = new TelephoneBook();
				int id = book.Save(new TelephoneBookEntry { Name = "Routed " + Guid.NewGuid() });
				WorkflowEngine en = new WorkflowEngine("ExampleWorkflow");
				Tasks tasks = new Tasks();
				// Lists open tasks as tasking, operator and group, with -1 meaning none. The
				// filter keeps only operators up to 2 and groups up to 1, so the expected text
				// does not depend on other accounts in the database.
				Func<string> open = () => string.Join(",", tasks.GetNonSystemTasksFor("ExampleWorkflow", id).Where(x => x.FK_ForOperatorID <= 2 && x.FK_ForOperatorGroupID <= 1).Select(x => (x.FK_TaskingID == a.PK_ID ? "a" : x.FK_TaskingID == b.PK_ID ? "b" : "p" + (x.FK_ProcessID == p2 ? 2 : 1)) + x.FK_ForOperatorID + "/" + x.FK_ForOperatorGroupID).Distinct().OrderBy(x => x, StringComparer.Ordinal));
				// Covers this definition's expired system tasks, giving true where the task
				// belongs to sys.
				Func<string> expired = () => string.Join(",", tasks.GetSystemTasksExpired().Where(x => x.FK_DefinitionID == d).Select(x => x.FK_TaskingID == sys.PK_ID));
				en.BeginProcessing(d, id, "Entry");
				Task[] all = tasks.GetNonSystemTasksFor("ExampleWorkflow", id);
				// Tasking a gives one task for operator 1 and one for group 1. TaskEveryone gives
				// b a task for group 1 and one each for operators 1 and 2. Only sys has expired,
				// and the process start's SetStateValid sets state 1.
				string begun = open() + "|" + expired() + "|" + book.GetTelephoneBookByID(id).State
					+ "|" + string.Join(",", tasks.GetOperatorTasks(1, "1").Where(x => x.FK_DefinitionID == d).Select(x => x.FK_TaskingID == a.PK_ID ? "a" : "b"))
					+ "," + tasks.GetOperatorTasks(2, "").Count(x => x.FK_DefinitionID == d) + "," + tasks.GetOperatorTasks(-1, "1").Count(x => x.FK_DefinitionID == d);
				// The wait process is invoked both before and after a's exit is taken. The check
				// that follows shows that only b's tasks remain and that the entry still exists.
				en.InvokeProcess(p2, id, "Entry");
				en.ProcessExitAction(all.First(x => x.FK_TaskingID == a.PK_ID).PK_ID, xa.PK_ID);
				en.InvokeProcess(p2, id, "Entry");
				string held = (tasks.GetNonSystemTasksFor("ExampleWorkflow", id).All(x => x.FK_TaskingID == b.PK_ID)) + "," + (book.GetTelephoneBookByID(id) != null);
				// b's exit runs DeleteRecord, so the entry is gone. The second call, with task id
				// -1, takes the same path without a task, and afterwards no expired system task is
				// left for the definition.
				en.ProcessExitAction(all.First(x => x.FK_TaskingID == b.PK_ID).PK_ID, xb.PK_ID);
				en.ProcessExitAction(-1, xb.PK_ID);
				string taken = (book.GetTelephoneBookByID(id) == null) + "," + expired();
				// Invoking the wait process now gives a single task for operator 2.
				en.InvokeProcess(p2, id, "Entry");
				Task w = tasks.GetNonSystemTasksFor("ExampleWorkflow", id).Single();
				// The ids are replaced with placeholders so the URLs compare as fixed text.
				// GetExitUI builds the add-history URL from the task and exit ids and returns an
				// empty string for an unknown UI method.
				string moved = open() + "," + expired() + "|" + en.GetViewURL(w).Replace("ID=" + id + "&TaskID=" + w.PK_ID, "ID=D&TaskID=T")
					+ "|" + en.GetEditURL(w).Replace("ID=" + id + "&TaskID=" + w.PK_ID, "ID=D&TaskID=T") + "|" + en.GetExitUI("ApprovalHistory", 5, 6) + "|" + en.GetExitUI("NoSuchUI", 5, 6);
				// ClearProcessingFor removes the entry's remaining tasks.
				en.ClearProcessingFor(id);
				string cleared = open();
				new Definitions().DeleteByID(d);
				return begun + "|" + held + "|" + taken + "|" + moved + "|" + cleared;
			});
			Assert.Equal("a-1/1,a1/-1,b-1/1,b1/-1,b2/-1|True|1|a,b,1,2|True,True|True,True|p22/-1,|~/extensions/exampleworkflow/Forms/ui_WFViewForm.aspx?ID=D&TaskID=T"
				+ "|~/extensions/exampleworkflow/Forms/ui_WFEditForm.aspx?ID=D&TaskID=T|~/extensions/exampleworkflow/Forms/ui_WFAddHistory.aspx?TaskID=5&ExitID=6||", result);
		}

		[Fact]
		public void AFailingRoutingMethodStopsTheProcessWithItsError()
		{
			string result = _Host.Run(() =>
			{
				int d = new Definitions().Save(new Definition { HandlerCodeID = "FailingRoute", DefName = "Test " + Guid.NewGuid() });
				NewTasking(NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), "", "", "NoOne");
				string error = "none";
				// GetBaseException reaches the innermost exception, so the message is the one
				// thrown by NoOne.
				try { new WorkflowEngine("FailingRoute").BeginProcessing(d, 1, "Entry"); }
				catch (Exception ex) { error = ex.GetBaseException().Message; }
				new Definitions().DeleteByID(d);
				return error;
			});
			Assert.Equal("no one to route to", result);
		}

		[Fact]
		public void BaseHandlerDefaultsFollowTheDefinitionsTasksAndSeededAccounts()
		{
			string result = _Host.Run(() =>
			{
				int d = NewDefinition();
				NewTasking(NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), "1", "", "");
				WorkflowEngine en = new WorkflowEngine("ExampleWorkflow");
				// Before any data is processed, the definition can be edited and deleted. While
				// data is in process, it can be neither. After OnDeleteDefinition, both are
				// allowed again.
				string before = en.CanBeEdited(d) + "," + en.CanBeDeleted(d);
				en.BeginProcessing(d, -d, "x");
				string during = en.CanBeEdited(d) + "," + en.CanBeDeleted(d);
				en.OnDeleteDefinition(d);
				string after = en.CanBeEdited(d) + "," + en.CanBeDeleted(d);
				new Definitions().DeleteByID(d);
				// Operator 1 is the seeded administrator, and group 1 and operator 2 resolve to
				// the seeded group and user. Negative ids give null.
				WorkflowTaskableOperator admin = en.GetTaskableOperators().Cast<WorkflowTaskableOperator>().Single(o => o.OperatorID == 1);
				return before + "|" + during + "|" + after + "|" + admin.OperatorName + "," + admin.Email
					+ "," + en.GetTaskableOperators().Cast<WorkflowTaskableOperator>().Any(o => o.OperatorName == "Flux User")
					+ "," + en.GetTaskableGroups().Cast<WorkflowTaskableGroup>().Single(g => g.GroupID == 1).GroupName
					+ "," + en.GetTaskableOperator(2).OperatorName + "," + en.GetTaskableGroup(1).GroupName + "," + (en.GetTaskableOperator(-5) == null) + (en.GetTaskableGroup(-5) == null);
			});
			Assert.Equal("True,True|False,False|True,True|Flux Administrator,admin@flux.local,True,CMS Editors,Flux User,CMS Editors,TrueTrue", result);
		}

		[Fact]
		public void GotoProcessConfiguredByItsConfigInvokesTheChosenProcess()
		{
			string result = _Host.Run(() =>
			{
				int d = NewDefinition();
				int p1 = NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), p2 = NewProcess(d, 2, WorkflowProcessType.PROCESS_NORMAL);
				Tasking t = NewTasking(p1, "1", "", "");
				NewTasking(p2, "2", "", "");
				WorkflowEngine en = new WorkflowEngine("ExampleWorkflow");
				IWorkflowHandlerMethodConfig cfg = en.GetConfigObjectForMethod("GotoProcess");
				// Controls are added for this definition and process before the bag naming p2 is
				// loaded. The serialised bag becomes the exit action's property bag.
				cfg.AddFormControls(new Page(), "ExampleWorkflow", d, p1);
				cfg.DeSerialise("<Config><GotoProcessID>" + p2 + "</GotoProcessID></Config>");
				TaskExitPath ep = NewExitPath(t.PK_ID, "", "");
				new ExitActions().Save(new ExitAction { FK_ExitPathID = ep.PK_ID, Rank = 1, Method = "GotoProcess", PropertyBag = cfg.Serialise() });
				en.BeginProcessing(d, -d, "x");
				// Taking the exit runs GotoProcess, which moves the single task to p2 and routes
				// it to operator 2.
				en.ProcessExitAction(new Tasks().GetNonSystemTasksFor("ExampleWorkflow", -d).Single().PK_ID, ep.PK_ID);
				Task moved = new Tasks().GetNonSystemTasksFor("ExampleWorkflow", -d).Single();
				en.ClearProcessingFor(-d);
				new Definitions().DeleteByID(d);
				return (moved.FK_ProcessID == p2) + "," + moved.FK_ForOperatorID;
			});
			Assert.Equal("True,2", result);
		}
	}

	/// <summary>A handler (registered by the tests' add-in file) whose routing method fails, as one whose source of users is gone would.</summary>
	public class FailingRouteHandler : FluxBaseHandler
	{
		/// <summary>
		/// The failing-route test names this method as its tasking's routing method and expects
		/// this message as the base exception's.
		/// </summary>
		public int[] NoOne(WorkflowEngine Engine, UserCallbackType Type, int ProcessID, int DataID, string DataName)
		{
			throw new InvalidOperationException("no one to route to");
		}
	}
}
