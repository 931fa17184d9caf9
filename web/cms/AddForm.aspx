<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSContentForm" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected override string FormTypeCode { get { return "page"; } }

	protected override void SaveContent(ref ContentObject save)
	{
		save.NodeName = NodeName.Text;
		save.NodeTitle = NodeTitle.Text;
		save.XMLData = Body.Text;
		Embargo.QuickSave(ref save);
		Taxonomy.QuickSave(ref save);
	}
</script>
<html>
<head runat="server"><title>Add page</title></head>
<body>
<form runat="server">
	<h1>Add page</h1>
	<p>Title: <asp:TextBox ID="NodeTitle" runat="server" /><asp:RequiredFieldValidator ControlToValidate="NodeTitle" ErrorMessage="Enter a title" runat="server" /></p>
	<p>Name: <asp:TextBox ID="NodeName" runat="server" /><asp:RequiredFieldValidator ControlToValidate="NodeName" ErrorMessage="Enter a name" runat="server" /></p>
	<p>Body:<br /><asp:TextBox ID="Body" TextMode="MultiLine" Rows="10" Columns="60" runat="server" /></p>
	<flux:EmbargoSection ID="Embargo" runat="server" />
	<p>Categories:</p>
	<flux:DataTaxonomySelection ID="Taxonomy" runat="server" />
	<asp:ValidationSummary runat="server" />
	<asp:Button ID="btnSave" Text="Save" OnClick="btnSave_Click" runat="server" />
	<asp:Button ID="btnCancel" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" runat="server" />
</form>
</body>
</html>
