using System;
using System.Linq;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.BaseHandlers;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Core.Systems.Workflow.Info;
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
				string methods = string.Join(",", engine.GetWorkflowMethods().Cast<WorkflowMethodInfo>().Select(m => m.MethodName).OrderBy(m => m));
				string taskable = string.Join(",", engine.GetWorkflowTaskableMethods().Cast<WorkflowTaskableMethodInfo>().Select(m => m.MethodName));
				string ui = string.Join(",", engine.GetWorkflowUIMethods().Cast<WorkflowUIMethodInfo>().Select(m => m.FriendlyName));
				return methods + "|" + taskable + "|" + ui + "|" + engine.GetConfigObjectForMethod("SendSimpleEmail").GetType().Name
					+ "|" + (engine.GetConfigObjectForMethod("SetStateValid") == null);
			});
			Assert.Equal("DeleteRecord,GotoProcess,SendEmail,SendSimpleEmail,SetStateValid|TaskEveryone|Add Approval History Note|SimpleSendAnEmailConfig|True", result);
			Assert.Throws<NullReferenceException>(() => _Host.Run<object>(() => new WorkflowEngine("NoSuchHandler")));
		}

		[Fact]
		public void GetNowPlusTimescaleAddsEachUnit()
		{
			double[] minutes = _Host.Run(() =>
			{
				WorkflowEngine engine = new WorkflowEngine("ExampleWorkflow");
				DateTime now = DateTime.Now;
				return new[] { WorkflowTimescale.MINUTE, WorkflowTimescale.HOUR, WorkflowTimescale.DAY, WorkflowTimescale.MONTH, WorkflowTimescale.YEAR }
					.Select(u => (engine.GetNowPlusTimescale(2, u) - now).TotalMinutes)
					.Concat(new[] { (engine.GetNowPlusTimescale(0, WorkflowTimescale.YEAR) - now).TotalMinutes }).ToArray();
			});
			double[] expected = { 2, 120, 2 * 1440, (DateTime.Now.AddMonths(2) - DateTime.Now).TotalMinutes, (DateTime.Now.AddYears(2) - DateTime.Now).TotalMinutes, 0 };
			for (int i = 0; i < expected.Length; i++)
				Assert.InRange(minutes[i], expected[i] - 1, expected[i] + 1);
		}

		[Fact]
		public void TaskingDisplaysStartAndDeadline()
		{
			Tasking t = new Tasking { ActivateTaskAt = 2, ActivateTaskAtUnit = WorkflowTimescale.DAY, DeadlineTaskAt = 5, DeadlineTaskAtUnit = WorkflowTimescale.HOUR };
			Assert.Equal("2 day(s)", t.CalcStart);
			Assert.Equal("5 hour(s)", t.CalcDeadline);
			t.DeadlineTaskAtUnit = WorkflowTimescale.MINUTE;
			t.DeadlineTaskAt = 100;
			Assert.Equal("No deadline", t.CalcDeadline);
			t.SystemTask = true;
			t.SystemExitAt = 30;
			Assert.Equal("30 minute(s)", t.CalcStart);
			Assert.Equal("No deadline", t.CalcDeadline);
		}
	}
}
