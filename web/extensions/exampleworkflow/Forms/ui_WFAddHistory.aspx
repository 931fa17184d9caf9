<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.AdministrationModulePage" %>
<%@ Import Namespace="Example.Workflow.Objects" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.Workflow" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.Workflow.Bases" %>
<script runat="server">
	void Add_Click(object sender, EventArgs e)
	{
		Task task = new Tasks().GetTasksByID(GetAttribute("TaskID", -1));
		if (task == null) { Message.Text = "The task has already been taken."; return; }
		TelephoneBook book = new TelephoneBook();
		TelephoneBookEntry entry = book.GetTelephoneBookByID(task.FK_DataID);
		if (entry != null)
		{
			entry.ApprovalHistory += Note.Text + "\n";
			book.Save(entry);
		}
		new WorkflowEngine(task.HandlerCodeID).ProcessExitAction(task.PK_ID, GetAttribute("ExitID", -1));
		Message.Text = "Note added, exit path taken.";
	}
</script>
<html>
<head><title>Add approval history note</title></head>
<body>
	<form runat="server">
		<p>Note:<br /><asp:TextBox ID="Note" TextMode="MultiLine" Rows="5" runat="server" /></p>
		<asp:Button ID="Add" Text="Add note and continue" OnClick="Add_Click" runat="server" />
		<asp:Label ID="Message" runat="server" />
	</form>
</body>
</html>
