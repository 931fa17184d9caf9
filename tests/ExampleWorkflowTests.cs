/*
 * Tests the example TelephoneBook manager and a WorkflowEngine built for "ExampleWorkflow". The
 * first test saves, updates, reads and deletes an entry, and checks that the approved list holds
 * it only once State is 1. The second test checks the engine's data dictionary keys and the
 * replacement of [/Key/] fields. It also checks that a definition with an entry attached cannot be
 * deleted until that entry is removed.
 */
using System;
using System.Linq;
using Example.Workflow.Objects;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Info;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class ExampleWorkflowTests
	{
		private readonly FluxHost _Host;
		public ExampleWorkflowTests(FluxHost host) { _Host = host; }

		[Fact]
		public void TelephoneBookEntriesAreSavedReadAndDeleted()
		{
			string result = _Host.Run(() =>
			{
				TelephoneBook book = new TelephoneBook();
				string notes = new string('n', 5000) + "end";
				TelephoneBookEntry e = new TelephoneBookEntry { Name = "Tel " + Guid.NewGuid(), Tel = "0123", Notes = notes, ApprovalHistory = "h" };
				int id = book.Save(e);
				// A new entry shows in the full list but not in the approved one, giving "1,0".
				string pending = book.GetAllTelephoneBook().Count(x => x.PK_ID == id) + "," + book.GetApprovedTelephoneBook().Count(x => x.PK_ID == id);
				e.State = 1; e.Tel = "999";
				book.Save(e);
				TelephoneBookEntry r = book.GetTelephoneBookByID(id);
				// FK_WorkflowDefinition was never set, and it reads back as -1.
				string read = (r.Name == e.Name) + "," + r.Tel + "," + r.State + "," + (r.Notes == notes) + "," + r.ApprovalHistory + "," + r.FK_WorkflowDefinition
					+ "," + book.GetApprovedTelephoneBook().Count(x => x.PK_ID == id);
				// DeleteByID reports True for the saved row and False for id -1, which has no row.
				return pending + "|" + read + "|" + book.DeleteByID(id) + "," + (book.GetTelephoneBookByID(id) == null) + "," + book.DeleteByID(-1);
			});
			Assert.Equal("1,0|True,999,1,True,h,-1,1|True,True,False", result);
		}

		[Fact]
		public void HandlerDictionaryFillsFieldsAndEntriesBlockDeletingTheirDefinition()
		{
			string result = _Host.Run(() =>
			{
				int d = WorkflowTests.NewDefinition();
				TelephoneBook book = new TelephoneBook();
				TelephoneBookEntry e = new TelephoneBookEntry { Name = "Ann", Tel = "555", Notes = "n", FK_WorkflowDefinition = d };
				int id = book.Save(e);
				WorkflowEngine en = new WorkflowEngine("ExampleWorkflow");
				string keys = string.Join(",", en.GetDataDictionary().Cast<WorkflowDataDictionary>().Select(k => k.KeyName));
				// Known keys are filled from the entry. [/Other/] is not a dictionary key and is
				// left as written. The id is replaced with "ID" so that the expected text is
				// fixed.
				string text = en.ProcessDictionaryField("[/Name/] [/Tel/] [/Notes/] [/SuperUserEmail/] [/Other/] <[/PK_ID/]>", id).Replace("<" + id + ">", "ID");
				string blocked = en.CanBeDeleted(d) + "," + en.CanBeEdited(d) + "," + book.GetAllTelephoneBookForWF(d).Length;
				book.DeleteByID(id);
				en = new WorkflowEngine("ExampleWorkflow");
				// Once the entry is deleted, both lookups for its id give empty strings, so this
				// part is just "True,".
				string freed = en.CanBeDeleted(d) + "," + en.DataDictionaryItem("Name", id) + en.ProcessDictionaryField("[/Name/]", id);
				new Definitions().DeleteByID(d);
				return keys + "|" + text + "|" + blocked + "|" + freed;
			});
			Assert.Equal("PK_ID,Name,Tel,Notes,SuperUserEmail|Ann 555 n superuser@mail.example [/Other/] ID|False,True,1|True,", result);
		}
	}
}
