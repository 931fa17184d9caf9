<%@ Page Language="C#" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.CMS" %>
<script runat="server">
	protected ContentObject Node;

	void Page_Load(object sender, EventArgs e)
	{
		int id;
		int.TryParse(Request.QueryString["nodeid"], out id);
		Node = ContentQuery.GetByID(id);
		if (Node == null) { Response.StatusCode = 404; Response.End(); }
	}
</script>
<html>
<head><title><%= Server.HtmlEncode(Node.NodeTitle) %></title></head>
<body>
	<h1><%= Server.HtmlEncode(Node.NodeTitle) %></h1>
	<p><%= Server.HtmlEncode(Node.NodePath + Node.NodeName) %></p>
	<div><%= Server.HtmlEncode(Node.XMLData) %></div>
</body>
</html>
