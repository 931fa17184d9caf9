/*
 * Sends mail through the framework's mail handlers and finds the resulting messages in the maildir
 * that Received reads. The first test sends with SimpleMail and LegacySmtpAuthMail, then again
 * after putting credentials into the cached configuration. The second test builds a workflow whose
 * system exit path carries SendSimpleEmail and SendEmail actions and runs it. Subjects include a
 * GUID so each test finds only its own messages, and the checks happen after Run returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using Example.Workflow.Objects;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Services.MailHandlers;
using Selsania.Flux.Core.Services.XML;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class MailTests
	{
		private readonly FluxHost _Host;
		public MailTests(FluxHost host) { _Host = host; }

		// The message with this subject that the SMTP stand-in of start.sh wrote to its maildir, or null
		private static string Received(string subject)
		{
			// Makes 50 passes with a 100 ms sleep after each, including the last, about five
			// seconds in all. The subject must end the line, so a longer subject with the same
			// start does not match.
			for (int i = 0; i < 50; i++, Thread.Sleep(100))
				foreach (string f in Directory.Exists("/tmp/flux-mail/new") ? Directory.GetFiles("/tmp/flux-mail/new") : new string[0])
				{
					string m = File.ReadAllText(f);
					if (m.Contains("Subject: " + subject + "\n")) return m;
				}
			return null;
		}

		[Fact]
		public void MailHandlersDeliverToTheMailServerWithAndWithoutCredentials()
		{
			string[] subjects = _Host.Run(() =>
			{
				string p = Guid.NewGuid().ToString("N");
				// Returns the subject it used, so the caller knows what to look for. p adds 32 hex
				// characters.
				Func<IMailHandler, string, string> send = (h, s) => { h.SendMail(new StandardMailMessage { From = FluxConfig.SystemEmail, To = "to@flux.local", Subject = s + p, Body = "Sent by " + s }); return s + p; };
				string[] plain = { send(new SimpleMail(), "Simple"), send(new LegacySmtpAuthMail(), "Legacy") };
				Hashtable config = (Hashtable)HttpRuntime.Cache["Flux.CONFIG"];
				// The credentials go straight into the cached Hashtable rather than the file. They
				// are reset to empty strings in finally so later sends go without them.
				config["MailUsername"] = "flux"; config["MailPassword"] = "secret";
				try { return plain.Concat(new[] { send(new SimpleMail(), "SimpleAuth"), send(new LegacySmtpAuthMail(), "LegacyAuth") }).ToArray(); }
				finally { config["MailUsername"] = ""; config["MailPassword"] = ""; }
			});
			foreach (string s in subjects)
			{
				string m = Received(s);
				Assert.NotNull(m);
				Assert.Matches("(?m)^From: <?flux@localhost>?$", m);
				Assert.Matches("(?m)^To: <?to@flux.local>?$", m);
				// Removes the 32-character GUID, so "SimpleAuth" plus p gives back "SimpleAuth".
				Assert.Contains("Sent by " + s.Substring(0, s.Length - 32), m);
			}
		}

		[Fact]
		public void SystemTaskExitSendsBothEmailMethodsWithDictionaryFieldsReplaced()
		{
			string p = _Host.Run(() =>
			{
				string u = Guid.NewGuid().ToString("N");
				int d = WorkflowTests.NewDefinition();
				Tasking sys = WorkflowTests.NewTasking(WorkflowTests.NewProcess(d, 1, WorkflowProcessType.PROCESS_NORMAL), "", "", "", true, 0);
				sys.CreateSystemExitPath();
				foreach (string m in new[] { "SendSimpleEmail", "SendEmail" })
				{
					PropertyBag bag = new PropertyBag();
					bag.Add("ToEmail", "[/SuperUserEmail/]");
					bag.Add("SubjectLine", m + u + " [/Name/]");
					bag.Add("Body", "Call [/Name/] on [/Tel/]");
					new ExitActions().Save(new ExitAction { FK_ExitPathID = sys.ExitPaths[0].PK_ID, Rank = 1, Method = m, PropertyBag = bag.Serialise() });
				}
				int id = new TelephoneBook().Save(new TelephoneBookEntry { Name = "Ann", Tel = "555" });
				WorkflowEngine en = new WorkflowEngine("ExampleWorkflow");
				en.BeginProcessing(d, id, "Ann");
				// Single requires exactly one expired system task for this definition and throws
				// otherwise.
				en.ProcessExitAction(new Tasks().GetSystemTasksExpired().Single(t => t.FK_DefinitionID == d).PK_ID, sys.ExitPaths[0].PK_ID);
				new TelephoneBook().DeleteByID(id);
				new Definitions().DeleteByID(d);
				return u;
			});
			foreach (string m in new[] { Received("SendSimpleEmail" + p + " Ann"), Received("SendEmail" + p + " Ann") })
			{
				Assert.NotNull(m);
				Assert.Matches("(?m)^From: <?flux@localhost>?$", m);
				Assert.Matches("(?m)^To: <?superuser@mail.example>?$", m);
				Assert.Contains("Call Ann on 555", m);
			}
		}
	}
}
