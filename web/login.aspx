<%@ Page Language="C#" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.Security" %>
<script runat="server">
	void SignIn(object sender, EventArgs e)
	{
		AdministrationUser user = new AdministrationUsers().GetUserByFormCredentials(Email.Text, Password.Text);
		if (user == null) { Message.Text = "Unknown e-mail address or password."; return; }
		FormsAuthentication.RedirectFromLoginPage(user.EMailAddress, false);
	}
</script>
<html>
<head><title>Sign in</title></head>
<body>
	<form runat="server">
		<h1>Selsania Flux: sign in</h1>
		<p>E-mail <asp:TextBox ID="Email" runat="server" /></p>
		<p>Password <asp:TextBox ID="Password" TextMode="Password" runat="server" /></p>
		<asp:Button ID="Go" Text="Sign in" OnClick="SignIn" runat="server" />
		<asp:Label ID="Message" runat="server" />
	</form>
</body>
</html>
