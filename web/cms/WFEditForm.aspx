<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSWFEditForm" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected override void LoadContent(ContentObject load)
	{
		NodeTitle.Text = load.NodeTitle;
		Body.Text = load.XMLData;
	}

	protected override void SaveContent(ref ContentObject save)
	{
		save.NodeTitle = NodeTitle.Text;
		save.XMLData = Body.Text;
	}
</script>
<html>
<head runat="server"><title>Edit submitted page</title></head>
<body>
<form runat="server">
	<h1>Edit submitted page</h1>
	<p>Title: <asp:TextBox ID="NodeTitle" runat="server" /><asp:RequiredFieldValidator ControlToValidate="NodeTitle" ErrorMessage="Enter a title" runat="server" /></p>
	<p>Body:<br /><asp:TextBox ID="Body" TextMode="MultiLine" Rows="10" Columns="60" runat="server" /></p>
	<asp:Button ID="btnUpdate" Text="Save" OnClick="btnUpdate_Click" runat="server" />
</form>
</body>
</html>
