<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.AdministrationModulePage" %>
<%@ Import Namespace="Example.Workflow.Objects" %>
<script runat="server">
	protected TelephoneBookEntry Entry;

	void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack) WorkflowHeader.TaskID = GetAttribute("TaskID", -1);
		Entry = new TelephoneBook().GetTelephoneBookByID(GetAttribute("ID", -1));
		if (Entry == null) Entry = new TelephoneBookEntry();
	}
</script>
<html>
<head><title>Telephone book entry</title></head>
<body>
	<form runat="server">
		<flux:WorkflowHeaderControl ID="WorkflowHeader" runat="server" />
		<p>Name: <%= Server.HtmlEncode(Entry.Name) %></p>
		<p>Tel: <%= Server.HtmlEncode(Entry.Tel) %></p>
		<p>Notes: <%= Server.HtmlEncode(Entry.Notes) %></p>
		<p>Approval history: <%= Server.HtmlEncode(Entry.ApprovalHistory) %></p>
	</form>
</body>
</html>
