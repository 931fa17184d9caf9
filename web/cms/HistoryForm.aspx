<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSHistoryView" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected override void LoadContent(ContentObject load)
	{
		NodeTitle.Text = Server.HtmlEncode(load.NodeTitle);
		Body.Text = Server.HtmlEncode(load.XMLData);
		Versions.DataSource = new ContentManager().AdxGetAllVersionsFor(load.PK_ID);
		Versions.DataBind();
	}
</script>
<html>
<head runat="server"><title>Page history</title></head>
<body>
<form runat="server">
	<h1>Version <%= VersionID %>: <asp:Literal ID="NodeTitle" runat="server" /></h1>
	<pre><asp:Literal ID="Body" runat="server" /></pre>
	<h2>Versions</h2>
	<asp:Repeater ID="Versions" runat="server">
		<HeaderTemplate><ul></HeaderTemplate>
		<ItemTemplate><li><a href="HistoryForm.aspx?ContentID=<%# Eval("PK_ID") %>&amp;VersionID=<%# Eval("VersionNumber") %>">Version <%# Eval("VersionNumber") %></a>: <%# Server.HtmlEncode((string)Eval("NodeTitle")) %> (<%# Eval("WorkflowStatus") %>)</li></ItemTemplate>
		<FooterTemplate></ul></FooterTemplate>
	</asp:Repeater>
</form>
</body>
</html>
