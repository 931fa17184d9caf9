<%@ Control Language="C#" Inherits="Selsania.Flux.Core.UI.Abstract.SetupWizardBase" %>
<%@ Import Namespace="Selsania.Flux.Core.Collections" %>
<script runat="server">
	protected override Panel Base_ErrorContainer { get { return ErrorContainer; } }
	protected override Label Base_ErrorLabel { get { return ErrorLabel; } }

	public override bool FinishForm(BaseDictionary settings)
	{
		if (ServerName.Text.Trim() == "") return DoLocalError("Enter the database server.");
		settings["SQLServer"] = ServerName.Text.Trim();
		return true;
	}
</script>
<asp:Panel ID="ErrorContainer" runat="server"><asp:Label ID="ErrorLabel" runat="server" /></asp:Panel>
<p>Database server <asp:TextBox ID="ServerName" runat="server" /></p>
