<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSWFViewForm" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected override void LoadContent(ContentObject load)
	{
		WorkflowHeader.TaskID = TaskID;
		NodeTitle.Text = Server.HtmlEncode(load.NodeTitle);
		Body.Text = Server.HtmlEncode(load.XMLData);
	}
</script>
<html>
<head runat="server"><title>Submitted page</title></head>
<body>
<form runat="server">
	<flux:WorkflowHeaderControl ID="WorkflowHeader" runat="server" />
	<h1><asp:Literal ID="NodeTitle" runat="server" /></h1>
	<p><asp:Literal ID="Body" runat="server" /></p>
</form>
</body>
</html>
