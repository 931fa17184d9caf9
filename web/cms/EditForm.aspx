<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.CMS.CMSContentForm" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected override string FormTypeCode { get { return "page"; } }

	protected override void LoadContent(ContentObject load)
	{
		NodeTitle.Text = load.NodeTitle;
		Body.Text = load.XMLData;
		Embargo.QuickLoad(load);
		Taxonomy.PopulateTaxonomy(load);
	}

	protected override void SaveContent(ref ContentObject save)
	{
		save.NodeTitle = NodeTitle.Text;
		save.XMLData = Body.Text;
		Embargo.QuickSave(ref save);
		Taxonomy.QuickSave(ref save);
	}

	void btnAttach_Click(object sender, EventArgs e)
	{
		if (!Page.IsValid) return;
		Body.Text += "\n" + ResolveUrl(Attachment.Filename);
	}
</script>
<html>
<head runat="server"><title>Edit page</title></head>
<body>
<form runat="server">
	<h1>Edit page</h1>
	<p>Title: <asp:TextBox ID="NodeTitle" runat="server" /><asp:RequiredFieldValidator ControlToValidate="NodeTitle" ErrorMessage="Enter a title" runat="server" /></p>
	<p>Body:<br /><asp:TextBox ID="Body" TextMode="MultiLine" Rows="10" Columns="60" runat="server" /></p>
	<p>File (uploaded into or selected from ~/assets, its address added to the body):
		<flux:AssetFileUpload ID="Attachment" runat="server" />
		<flux:AssetFileUploadValidator ControlToValidate="Attachment" ValidationGroup="Attach" ErrorMessage="Choose a file" runat="server" />
		<asp:Button ID="btnAttach" Text="Add to body" OnClick="btnAttach_Click" ValidationGroup="Attach" runat="server" /></p>
	<flux:EmbargoSection ID="Embargo" runat="server" />
	<p>Categories:</p>
	<flux:DataTaxonomySelection ID="Taxonomy" runat="server" />
	<asp:ValidationSummary runat="server" />
	<asp:Button ID="btnSave" Text="Save" OnClick="btnSave_Click" runat="server" />
	<asp:Button ID="btnCancel" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" runat="server" />
</form>
</body>
</html>
