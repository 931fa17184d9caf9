<%@ Page Language="C#" Inherits="Selsania.Flux.Core.UI.AdministrationModulePage" %>
<%@ Register TagPrefix="example" TagName="WizardPane" Src="WizardPane.ascx" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Globalization" %>
<%@ Import Namespace="Selsania.Flux.Core.Collections" %>
<%@ Import Namespace="Selsania.Flux.Core.Data" %>
<%@ Import Namespace="Selsania.Flux.Core.Systems.UI.Menus" %>
<script runat="server">
	public override string RequiredPermissionCode { get { return "FluxCMSAccess"; } }
	public override bool CheckFluxConfiguredOnStart { get { return true; } }

	void Page_Load(object sender, EventArgs e)
	{
		IMenuEntry home = new MenuApplicationLink(this, "~/default.aspx", "Home");
		HomeLink.NavigateUrl = home.NavigateUrl;
		HomeLink.Text = home.Text;
		HomeLink.Target = home.Target;
		UserName.Text = Server.HtmlEncode(CurrentUser.RealName);
		Grid.SortDirectionCommand += delegate { Bind(); };
		Pager.OnRepage += Bind;
		Pager.OnRPPChanged += delegate(int rpp) { SetUserSetting("/Example", "RowsPerPage", rpp); };
		Wizard.Initialise(SessionDictionary.Config);
		if (IsPostBack) return;
		Pager.RowsPerPage = GetAttribute("rpp", UserSetting("/Example", "RowsPerPage", 5));
		Bind();
	}

	void Bind()
	{
		DataTable months = new DataTable();
		months.Columns.Add("Number", typeof(int));
		months.Columns.Add("Month");
		for (int i = 1; i <= 12; i++) months.Rows.Add(i, CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(i));
		months.DefaultView.Sort = Grid.CurrentSort + (Grid.CurrentSortDirection == DataSortDirection.DESCENDING ? " DESC" : "");
		Pager.DataSource = months.DefaultView;
		Pager.DataBind();
	}

	void Grid_Selected(object sender, EventArgs e)
	{
		Selected.Text = "Selected: " + Grid.DataKeys[Grid.SelectedIndex];
	}

	void Check_Click(object sender, EventArgs e)
	{
		if (!IsValid) return;
		Dates.Text = "Dates: " + When.DateTimeValue.ToString("dd MMM yyyy") + " until "
			+ (Until.Text == "" ? "open" : Until.DateTimeValue.ToString("dd MMM yyyy HH:mm"));
	}

	void Finish_Click(object sender, EventArgs e)
	{
		if (Wizard.FinishForm(SessionDictionary.Config)) WizardResult.Text = "Server: " + Server.HtmlEncode(SessionDictionary.Config["SQLServer"]);
	}
</script>
<html>
<head><title>Selsania Flux: controls</title></head>
<body>
	<form runat="server">
		<p><asp:HyperLink ID="HomeLink" runat="server" /> &middot; signed in as <asp:Literal ID="UserName" runat="server" /></p>
		<flux:TabBlock ID="ExampleTabs" runat="server">
			<flux:Tab Title="Grid" ContainerID="GridTab" />
			<flux:Tab Title="Boxes" ContainerID="BoxesTab" />
			<flux:Tab Title="Dates" ContainerID="DatesTab" />
			<flux:Tab Title="Wizard" ContainerID="WizardTab" />
		</flux:TabBlock>
		<div id="GridTab">
			<flux:StandardDataGrid ID="Grid" StartSort="Month" AllowSorting="true" DataKeyField="Month" OnSelectedIndexChanged="Grid_Selected" runat="server">
				<Columns>
					<asp:BoundColumn DataField="Month" HeaderText="Month" SortExpression="Month" />
					<asp:BoundColumn DataField="Number" HeaderText="Number" SortExpression="Number" />
				</Columns>
			</flux:StandardDataGrid>
			<flux:DataPager ID="Pager" LinkGrid="Grid" runat="server" />
			<asp:Label ID="Selected" runat="server" />
		</div>
		<div id="BoxesTab">
			<flux:HostTable runat="server">
				<flux:PanelBox ID="Box" Title="Panel box" runat="server">
					<flux:Section ID="BoxSection" Title="Section" runat="server">
						<flux:ShadePadBox runat="server">
							<flux:PadBox runat="server">
								<flux:Panel ID="BoxPanel" runat="server">Boxed content</flux:Panel>
							</flux:PadBox>
						</flux:ShadePadBox>
					</flux:Section>
				</flux:PanelBox>
			</flux:HostTable>
			<flux:FrameBox ID="Frame" Title="Frame box" URL="~/default.aspx" Height="150px" runat="server" />
		</div>
		<div id="DatesTab">
			<p>Date<%= Required %> <flux:DateInput ID="When" runat="server" />
				<flux:DateInputValidator ID="WhenValidator" ControlToValidate="When" ErrorMessage="Enter a date." runat="server" /></p>
			<p>Until <flux:DateInput ID="Until" Type="WITHTIME" runat="server" />
				<flux:DateInputValidator ID="UntilValidator" ControlToValidate="Until" AllowNulls="true" ErrorMessage="Enter a date and time or nothing." runat="server" /></p>
			<asp:Button ID="Check" Text="Check" OnClick="Check_Click" runat="server" />
			<asp:Label ID="Dates" runat="server" />
		</div>
		<div id="WizardTab">
			<example:WizardPane ID="Wizard" runat="server" />
			<asp:Button ID="Finish" Text="Finish" CausesValidation="false" OnClick="Finish_Click" runat="server" />
			<asp:Label ID="WizardResult" runat="server" />
		</div>
	</form>
</body>
</html>
