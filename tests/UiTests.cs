/*
 * Drives the example controls page through the host as different users and checks the rendered
 * HTML. Each post-back is built from the previous response by PageResult.PostBack, so view state
 * and hidden fields carry over. Small regex helpers pull hidden fields, grid rows and page counts
 * out of the body. Most tests post as the administrator; others create a user, move a settings
 * file aside for a moment, or build controls directly without a request.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Core.UI.Controls;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class UiTests
	{
		private const string Example = "example/Controls.aspx", Admin = "admin@flux.local";
		private readonly FluxHost _Host;
		public UiTests(FluxHost host) { _Host = host; }

		/// <summary>
		/// Re-requests the example page as the administrator with an empty query, posting the given
		/// page's form plus the name/value pairs in fields.
		/// </summary>
		private PageResult Post(PageResult page, params string[] fields) { return _Host.Page(Example, "", Admin, page.PostBack(fields)); }
		/// <summary>
		/// A failed match yields an empty string, so a missing element shows up as an empty value
		/// in the assertion rather than as an exception.
		/// </summary>
		private static string Find(string body, string pattern) { return Regex.Match(body, pattern).Groups[1].Value; }
		/// <summary>
		/// Depends on the rendered attribute order being name, then id, then value.
		/// </summary>
		private static string Hidden(string body, string name) { return Find(body, "name=\"" + name + "\" id=\"[^\"]*\" value=\"([^\"]*)\""); }
		/// <summary>
		/// Takes the first cell's text from each row whose second cell holds a number, which is how
		/// the grid's month rows render.
		/// </summary>
		private static string Months(string body) { return string.Join(",", Regex.Matches(body, "<td>(\\w+)</td><td>\\d+</td>").Cast<Match>().Select(m => m.Groups[1].Value)); }
		private static string Pages(string body) { return Find(body, "txtPageNo\">(\\d+)<") + " of " + Find(body, "txtTotalPages\">(\\d+)<"); }
		/// <summary>
		/// Finds the post-back target of the header link whose text starts with the given column
		/// name.
		/// </summary>
		private static string Header(string body, string column) { return Find(body, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\" style=\"[^\"]*\">" + column); }

		[Fact]
		public void AdministrationPageLinksTheStylesheetGatesByPermissionAndTracksTheScroll()
		{
			// ScrollTo on the query seeds the hidden scroll state, and a post-back then replaces
			// it with the posted value.
			PageResult first = _Host.Page(Example, "ScrollTo=150,50", Admin);
			Assert.Equal(200, first.Status);
			Assert.Contains("<link rel=\"stylesheet\" href=\"../admin/asset/style/GeneralStyle.css\" />", first.Body);
			Assert.Contains("signed in as Flux Administrator", first.Body);
			Assert.Equal("150,50", Hidden(first.Body, "__SCROLLBARSTATE"));
			Assert.Equal("10,20", Hidden(Post(first, "__SCROLLBARSTATE", "10,20").Body, "__SCROLLBARSTATE"));
			// A ScrollTo with only one number makes the page fail with a server error.
			Assert.Equal(500, _Host.Page(Example, "ScrollTo=150", Admin).Status);
			// A user without the needed permission is refused, and none of the grid tab is
			// rendered.
			PageResult refused = _Host.Page(Example, "", "user@flux.local");
			Assert.Equal(403, refused.Status);
			Assert.DoesNotContain("GridTab", refused.Body);
			string config = System.IO.Path.Combine(_Host.AppPath, "Settings", "Flux.Config");
			// With the settings file moved aside, the page redirects to the install setup. The
			// finally puts the file back because the host is shared with the other tests in the
			// collection.
			System.IO.File.Move(config, config + ".off");
			try { Assert.EndsWith("/admin/Setup/Install/default.aspx", _Host.Page(Example, "", Admin).Location); }
			finally { System.IO.File.Move(config + ".off", config); }
		}

		[Fact]
		public void UserSettingIsSavedThroughTheRegistryAndReadBackUnlessTheQueryGivesIt()
		{
			string email = _Host.Run(() =>
			{
				// A new super user with a unique address, so the rows-per-page setting saved for
				// them starts from the default.
				AdministrationUser u = new AdministrationUser { EMailAddress = Guid.NewGuid().ToString("N") + "@t.local", RealName = "UI", IsSuperUser = true };
				new AdministrationUsers().Save(u);
				return u.EMailAddress;
			});
			try
			{
				PageResult first = _Host.Page(Example, "", email);
				// Twelve month rows at five per page give three pages.
				Assert.Equal("1 of 3", Pages(first.Body));
				// Setting six rows per page gives two pages and saves the choice for this user.
				Assert.Equal("1 of 2", Pages(_Host.Page(Example, "", email, first.PostBack("Pager$edRPP", "6", "__EVENTTARGET", "Pager$btnSetRPP")).Body));
				// A new request with no query reads the saved six back.
				Assert.Equal("1 of 2", Pages(_Host.Page(Example, "", email).Body));
				// A numeric rpp on the query wins over the saved value, and twelve rows fit on one
				// page.
				Assert.Equal("1 of 1", Pages(_Host.Page(Example, "rpp=12", email).Body));
				// A non-numeric rpp is ignored, so the saved six applies again.
				Assert.Equal("1 of 2", Pages(_Host.Page(Example, "rpp=x", email).Body));
			}
			finally
			{
				// The lambda reads the address from the query string passed to Run and deletes the
				// user it belongs to.
				_Host.Run(() => { AdministrationUsers users = new AdministrationUsers(); users.DeleteByID(users.GetUserByEmail(HttpContext.Current.Request["email"]).PK_ID); return 0; }, "default.aspx", "email=" + email);
			}
		}

		[Fact]
		public void GridSortFlipsOnTheSameColumnResetsOnAnotherAndSelectsTheClickedRow()
		{
			PageResult first = _Host.Page(Example, "", Admin);
			// The grid starts sorted by Month ascending, which is alphabetical.
			Assert.Equal("April,August,December,February,January", Months(first.Body));
			Assert.Contains("Month<img src='/flux_client/1.0.0/StandardDataGrid/Img/ASCENDING.gif'", first.Body);
			Assert.Contains("onmouseover=\"StandardDataGrid_RowOver(this);\" onmouseout=\"StandardDataGrid_RowOut(this);\"", first.Body);
			// Clicking the column that is already sorted flips it to descending.
			PageResult flipped = Post(first, "__EVENTTARGET", Header(first.Body, "Month"));
			Assert.Equal("September,October,November,May,March", Months(flipped.Body));
			Assert.Contains("Month<img src='/flux_client/1.0.0/StandardDataGrid/Img/DESCENDING.gif'", flipped.Body);
			// Clicking a different column sorts by that column ascending.
			PageResult other = Post(flipped, "__EVENTTARGET", Header(flipped.Body, "Number"));
			Assert.Equal("January,February,March,April,May", Months(other.Body));
			Assert.Contains("Number<img src='/flux_client/1.0.0/StandardDataGrid/Img/ASCENDING.gif'", other.Body);
			// The row index is zero-based within the shown page, so row 1 of the Number-sorted
			// page is the second month.
			PageResult selected = Post(other, "__EVENTTARGET", "Grid", "__EVENTARGUMENT", "SelectRow|1");
			Assert.Contains("Selected: February", selected.Body);
			Assert.Contains("SelectRow|1&#39;)\" style=\"background-color:#C8D1FD;", selected.Body);
		}

		[Fact]
		public void PagerClampsAnOutOfRangeStartToTheLastPageAndIgnoresAnOutOfRangeJump()
		{
			// A start row past the end is clamped to the last page, which holds the two rows left
			// over from twelve at five per page, and Next is rendered disabled.
			PageResult last = _Host.Page(Example, "StartRow=999", Admin);
			Assert.Equal("3 of 3|October,September", Pages(last.Body) + "|" + Months(last.Body));
			Assert.Contains("<a id=\"Pager_btnNext\" class=\"aspNetDisabled\">", last.Body);
			// A jump to a page beyond the count leaves the pager where it was.
			PageResult jumped = Post(last, "Pager$edJumpPage", "9", "__EVENTTARGET", "Pager$btnJumpPage");
			Assert.Equal("3 of 3|October,September", Pages(jumped.Body) + "|" + Months(jumped.Body));
			// Previous moves back one page, to rows six to ten in alphabetical order.
			PageResult prev = Post(jumped, "__EVENTTARGET", "Pager$btnPrev");
			Assert.Equal("2 of 3|July,June,March,May,November", Pages(prev.Body) + "|" + Months(prev.Body));
		}

		[Fact]
		public void APagerBoundWithoutRowsIsShownAgainWhenRowsCome()
		{
			bool shown = _Host.Run(() =>
			{
				// The controls sit on a bare Page with no request cycle, and the pager finds the
				// grid through LinkGrid.
				Page page = new Page();
				page.Controls.Add(new DataGrid { ID = "Grid" });
				DataPager pager = new DataPager { LinkGrid = "Grid", StartRow = 1 };
				page.Controls.Add(pager);
				// The pager is bound first with no rows and then with three, and the test checks
				// that it is visible after the second bind.
				pager.DataSource = new int[0];
				pager.DataBind();
				pager.DataSource = new[] { 1, 2, 3 };
				pager.DataBind();
				return pager.Visible;
			});
			Assert.True(shown);
		}

		[Fact]
		public void TheFirstTabIsActiveAtFirstAndTheChosenTabStaysActiveAfterAPostBack()
		{
			PageResult first = _Host.Page(Example, "", Admin);
			// The first tab is activated by an inline script, and the other tabs render as
			// inactive with a click handler.
			Assert.Contains("<script language=\"javascript\">__Flux_SetActiveTab('GridTabtab', 'ExampleTabshidden', 'GridTab');</script>", first.Body);
			Assert.Contains("onclick=\"__Flux_SetActiveTab('DatesTabtab', 'ExampleTabshidden', 'DatesTab');\" nowrap='true' class='StyleTabInactive' id='DatesTabtab'>&nbsp;&middot; Dates", first.Body);
			// The chosen tab travels in the block's hidden field; after the post-back the script
			// activates it and the field keeps its value.
			PageResult back = Post(first, "ExampleTabshidden", "DatesTab");
			Assert.Contains("<script language=\"javascript\">__Flux_SetActiveTab('DatesTabtab', 'ExampleTabshidden', 'DatesTab');</script>", back.Body);
			Assert.Equal("DatesTab", Hidden(back.Body, "ExampleTabshidden"));
		}

		/// <summary>A tab block whose view state the test saves and loads, as a page does between two requests.</summary>
		private class TabBlockState : TabBlock
		{
			/// <summary>
			/// These expose the protected view state methods so the test can do what a page does
			/// between two requests.
			/// </summary>
			public object Save() { return SaveViewState(); }
			public void Load(object state) { LoadViewState(state); }
			public void Track() { TrackViewState(); }
		}

		[Fact]
		public void TabsRemovedAtRunTimeStayRemovedAfterAPostBack()
		{
			TabBlockState before = new TabBlockState(), after = new TabBlockState();
			before.Tabs.Add(new Tab { Title = "Declared" });
			// after gets the declared tab again, as a page rebuilds it from markup on the next
			// request.
			after.Tabs.Add(new Tab { Title = "Declared" });
			// Tracking has to start before the clear, because view state records only changes made
			// after tracking begins.
			before.Track();
			before.Tabs.Clear();
			// Loading the saved state into the rebuilt block replays the removal, so the declared
			// tab is gone.
			after.Load(before.Save());
			Assert.Empty(after.Tabs);
		}

		[Fact]
		public void BoxesRenderTheirFramesAroundTheirChildControls()
		{
			string body = _Host.Page(Example, "", Admin).Body;
			// Singleline lets the dots match across line breaks. The pattern checks the nesting of
			// the panel box, its section area and the padded tables around the child content.
			Assert.Matches(new Regex("class='HostPaneContent'>\\s*<table ID='Box'.*paneTopTile.jpg'>Panel box<.*class='PaneContent'>\\s*"
				+ "<DIV CLASS='SEC_TITLEAREANOCLICK'>.*class='SEC_TITLEAREA'>Section<.*<DIV ID='BoxSection_Area' NAME='BoxSection_Area'>\\s*"
				+ "<table[^>]*><tr><td class='pad10shade' valign='top'>\\s*<table[^>]*><tr><td class='pad10'>\\s*Boxed content\\s*</td></tr></table>\\s*</td></tr></table>\\s*"
				+ "<table[^>]*><tr><td[^>]*panelFooterTile.jpg'>[^\\n]*</DIV>\\s*</td><td[^>]*paneRightTile.jpg'>.*?paneBottomRight.jpg'[^>]*></td></tr></table>\\s*</td></tr></table>", RegexOptions.Singleline), body);
			// A frame box renders an iframe pointing at the given page and an inline script that
			// creates its client object.
			Assert.Matches(new Regex("<table ID='Frame'.*>Frame box<.*class='PaneContent'><iframe id=\"FrameFrame\"[^>]* src=\"/default.aspx\".*?paneBottomRight.jpg'[^>]*></td></tr></table><script language='javascript'>var FrameJS = new __FrameBox\\('Frame'\\);</script>", RegexOptions.Singleline), body);
		}

		[Fact]
		public void DateInputsOpenTheCalendarAndTheValidatorAcceptsADateOrEmptyOnlyWithAllowNulls()
		{
			PageResult first = _Host.Page(Example, "", Admin);
			Assert.Contains("<div id=\"__FluxCalendarPopup\"", first.Body);
			Assert.Contains("<input type=\"text\" name=\"When\" id=\"When\" /> <img src='/flux_client/1.0.0/DateInput/Calendar.gif' width='16' height='15' style='cursor:pointer;' onclick='__PopupCalendar(this, \"When\", CAL_JUSTDATE);'>", first.Body);
			Assert.Contains("onclick='__PopupCalendar(this, \"Until\", CAL_WITHTIME);'", first.Body);
			// Posts both inputs with the Check button and returns the label text plus a marker for
			// each validator message that appears.
			Func<string, string, string> check = (when, until) =>
			{
				string body = Post(first, "When", when, "Until", until, "Check", "Check").Body;
				return Find(body, "<span id=\"Dates\">([^<]*)<") + (body.Contains(">Enter a date.<") ? "|when" : "") + (body.Contains(">Enter a date and time or nothing.<") ? "|until" : "");
			};
			// An empty Until is accepted and shown as open.
			Assert.Equal("Dates: 05 Mar 2024 until open", check("05 Mar 2024", ""));
			// A long month name is accepted and shown in the short form.
			Assert.Equal("Dates: 05 Mar 2024 until 06 Mar 2024 14:30", check("5 March 2024", "06 Mar 2024 14:30"));
			// An impossible day of the month is refused by the When validator.
			Assert.Equal("|when", check("31/02/2024", ""));
			// When does not allow empty values, so an empty When is refused too.
			Assert.Equal("|when", check("", ""));
			// Until allows an empty value but still refuses an impossible date.
			Assert.Equal("|until", check("05 Mar 2024", "31/02/2024"));
		}

		[Fact]
		public void WizardPaneShowsItsErrorUntilInitialisedAgainAndTheMenuLinkOpensInTheApplication()
		{
			PageResult first = _Host.Page(Example, "", Admin);
			// The menu link targets the application frame.
			Assert.Contains("<a id=\"HomeLink\" href=\"/default.aspx\" target=\"application\">Home</a>", first.Body);
			Assert.DoesNotContain("Wizard_ErrorContainer", first.Body);
			// Finishing without a server name shows the error container with the validation
			// message.
			PageResult refused = Post(first, "Finish", "Finish");
			Assert.Contains("<div id=\"Wizard_ErrorContainer\">", refused.Body);
			Assert.Contains("<font color=red><b>Please correct the following error:</b><br/>Enter the database server.</font>", refused.Body);
			// Posting a server name clears the error and shows the result.
			PageResult done = Post(refused, "Wizard$ServerName", "db1", "Finish", "Finish");
			Assert.Contains("<span id=\"WizardResult\">Server: db1</span>", done.Body);
			Assert.DoesNotContain("Wizard_ErrorContainer", done.Body);
		}
	}
}
