<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.AdministrationModulePage" %>
<%@ Import Namespace="Example.Workflow.Objects" %>
<script runat="server">
	void Page_Load(object sender, EventArgs e)
	{
		if (IsPostBack) return;
		TelephoneBookEntry entry = new TelephoneBook().GetTelephoneBookByID(GetAttribute("ID", -1));
		if (entry == null) return;
		Name.Text = entry.Name;
		Tel.Text = entry.Tel;
		Notes.Text = entry.Notes;
	}

	void Save_Click(object sender, EventArgs e)
	{
		TelephoneBook book = new TelephoneBook();
		TelephoneBookEntry entry = book.GetTelephoneBookByID(GetAttribute("ID", -1));
		if (entry == null) return;
		entry.Name = Name.Text;
		entry.Tel = Tel.Text;
		entry.Notes = Notes.Text;
		book.Save(entry);
		Message.Text = "Saved.";
	}
</script>
<html>
<head><title>Edit telephone book entry</title></head>
<body>
	<form runat="server">
		<p>Name: <asp:TextBox ID="Name" runat="server" /></p>
		<p>Tel: <asp:TextBox ID="Tel" runat="server" /></p>
		<p>Notes:<br /><asp:TextBox ID="Notes" TextMode="MultiLine" Rows="5" runat="server" /></p>
		<asp:Button ID="Save" Text="Save" OnClick="Save_Click" runat="server" />
		<asp:Label ID="Message" runat="server" />
	</form>
</body>
</html>
