<%@ Page Language="C#" %>
<script runat="server">
	void Page_Load(object sender, EventArgs e)
	{
		new Selsania.Flux.Core.Systems.URLRewriter.Rewriter().RewriteFromHome(Context);
	}
</script>
<html>
<head><title>Selsania Flux</title></head>
<body>
	<h1>Selsania Flux</h1>
	<p>Signed in as: <%= User.Identity.IsAuthenticated ? Server.HtmlEncode(User.Identity.Name) : "nobody" %> (<a href="login.aspx">sign in</a>)</p>
</body>
</html>
