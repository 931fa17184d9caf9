<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSActionPane" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.Workflow.Bases" %>
<script runat="server">
	protected ContentObject Node;

	void Page_Load(object sender, EventArgs e)
	{
		Node = new ContentManager(true).AdxGetByID(ContentID);
		if (!IsPostBack)
		{
			Workflow.Items.Add(new ListItem("None: publish at once", "-1"));
			foreach (Definition d in new Definitions().GetDefinitionsByHandlerID(Constants.CMSWorkflowID))
				Workflow.Items.Add(new ListItem(d.DefName, d.PK_ID.ToString()));
		}
	}

	void btnCheckOut_Click(object sender, EventArgs e)
	{
		new ContentManager(true).CheckOut(ContentID, CurrentUser.PK_ID);
		GoBack(true);
	}

	void btnCheckIn_Click(object sender, EventArgs e)
	{
		new ContentManager(true).CheckIn(ContentID, CurrentUser.PK_ID, Notes.Text);
		GoBack(true);
	}

	void btnSubmit_Click(object sender, EventArgs e)
	{
		new ContentManager(true).SubmitForApproval(ContentID, int.Parse(Workflow.SelectedValue), CurrentUser.PK_ID);
		GoBack(true);
	}
</script>
<html>
<head runat="server"><title>Page actions</title></head>
<body>
<form runat="server">
	<h1><%= Node == null ? "No such page" : Server.HtmlEncode(Node.NodeTitle) + " (" + Node.WorkflowStatus + ")" %></h1>
	<p><asp:Button ID="btnCheckOut" Text="Check out" OnClick="btnCheckOut_Click" runat="server" /></p>
	<p>Notes: <asp:TextBox ID="Notes" runat="server" /> <asp:Button ID="btnCheckIn" Text="Check in" OnClick="btnCheckIn_Click" runat="server" /></p>
	<p>Workflow: <asp:DropDownList ID="Workflow" runat="server" /> <asp:Button ID="btnSubmit" Text="Submit" OnClick="btnSubmit_Click" runat="server" /></p>
</form>
</body>
</html>
