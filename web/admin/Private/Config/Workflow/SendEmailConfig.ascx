<%@ Control Language="C#" %>
<%@ Implements Interface="Selsania.Flux.Core.Systems.Workflow.Interfaces.IWorkflowConfigControl" %>
<%@ Import Namespace="Selsania.Flux.Core.Services.XML" %>
<script runat="server">
	public void SetWorkflow(string HandlerID, int DefinitionID, int ProcessID) { }

	public string Serialise()
	{
		PropertyBag pb = new PropertyBag();
		pb.Add("ToEmail", ToEmail.Text);
		pb.Add("SubjectLine", SubjectLine.Text);
		pb.Add("Body", Body.Text);
		return pb.Serialise();
	}

	public void DeSerialise(string XmlDatapacket)
	{
		PropertyBag pb = new PropertyBag(XmlDatapacket);
		ToEmail.Text = pb.Get("ToEmail", "");
		SubjectLine.Text = pb.Get("SubjectLine", "");
		Body.Text = pb.Get("Body", "");
	}
</script>
<p>To: <asp:TextBox ID="ToEmail" runat="server" /></p>
<p>Subject: <asp:TextBox ID="SubjectLine" runat="server" /></p>
<p>Body:<br /><asp:TextBox ID="Body" TextMode="MultiLine" Rows="10" runat="server" /></p>
