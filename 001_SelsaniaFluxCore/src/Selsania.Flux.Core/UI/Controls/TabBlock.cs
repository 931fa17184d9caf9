using Selsania.Flux.Core.UI.Controls.Base;
using System.Web.UI;
using System.Web.UI.WebControls;
using System;
using System.ComponentModel;

namespace Selsania.Flux.Core.UI.Controls
{
    
	/// <summary>
	/// Inner markup of the control is parsed into the Tabs property, one Tab per child element.
	/// </summary>
	[ParseChildren(true, "Tabs")]
	[DefaultProperty("Tabs")]
	public class TabBlock : BaseControl
	{
      

		protected	TabCollection	_tabs;

		[PersistenceMode( PersistenceMode.InnerDefaultProperty )]
		public TabCollection Tabs
		{
			// Created on first use. If tracking is already on, the collection starts tracking so
			// that tabs added later are saved.
			get 
			{
				if(_tabs == null)
				{
					_tabs = new TabCollection();
					if( IsTrackingViewState )
						_tabs.TrackViewState();
				}
				return _tabs;
			}
		}

		/// <summary>
		/// The arguments are the tab cell ID (ContainerID + "tab"), the hidden field name (ClientID
		/// + "hidden") and the container ID. They must match the IDs written in Render and OnInit;
		/// for example, ContainerID "pnlA" gives the cell "pnlAtab".
		/// </summary>
		private string SetTabActiveScript(Tab t)
		{
			return string.Format("__Flux_SetActiveTab('{0}', '{1}', '{2}');", t.ContainerID + "tab", this.ClientID + "hidden", t.ContainerID);
		}

		protected override void Render(HtmlTextWriter writer)
		{

			writer.Write("<table width='100%' cellspacing=0 cellpadding=0 border=0>");

			writer.Write("<tr><td class='StyleTabBlockCell'>");

			foreach(Tab t in Tabs)
			{
				string script = SetTabActiveScript(t);

				writer.Write("<div style=\"float:left;\">");
				writer.Write("<table class='StyleTabTable' cellspacing=0 cellpadding=0 border=0><tr>");
				// Every tab is written as inactive. The startup script registered in OnLoad or
				// ActivateFirstTab picks the active one on the client.
				writer.Write("<td onclick=\"{0}\" nowrap='true' class='StyleTabInactive' id='{1}tab'>", script, t.ContainerID);
				writer.Write("&nbsp;&middot; {0} &nbsp;&nbsp;", t.Title);
				writer.Write("</td>");
				writer.Write("</tr></table>");
				writer.Write("</div>");
			}


			writer.Write("</td></tr></table>");
		}

		protected override void OnInit(EventArgs e)
		{

			base.OnInit(e);
            
            LoadClientStyleSheet("TabBlock/TabBlock.css", "Selsania.Flux.Core.UI.Controls.TabBlockCSS");
            LoadClientScript("TabBlock/TabBlock.js", "Selsania.Flux.Core.UI.Controls.TabBlockJS");

			// The hidden field holds the ContainerID of the active tab. Registering it again with
			// the posted value keeps the selection across postbacks.
			string hiddenvarname = this.ClientID + "hidden";
			string actvalue = "";
			if (this.Page.Request[hiddenvarname] != null)
				actvalue = this.Page.Request[hiddenvarname];

			this.Page.ClientScript.RegisterHiddenField( hiddenvarname, actvalue );
	
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			string hiddenvarname = this.ClientID + "hidden";
			string actvalue = "";
			// No posted field means this is not a postback of this control, so the first tab is
			// shown. A posted empty value registers no script at all.
			if (this.Page.Request[hiddenvarname] == null)
			{
				ActivateFirstTab();
			}
			else
			{
				actvalue = this.Page.Request[hiddenvarname];
			}

			// Only a tab whose ContainerID equals the posted value is activated; an unknown value
			// activates nothing.
			if (actvalue != "")
			{
				foreach(Tab t in Tabs)
				{
					if (t.ContainerID == actvalue)
					{
						// Uses the same key as ActivateFirstTab, so only the first script
						// registered under that type and key is emitted.
						this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Selsania.Flux.UI.Controls.TabBlockJSStartup", string.Format("<script language=\"javascript\">{0}</script>", SetTabActiveScript(t)));
						break;
					}
				}
			}

		}

		public void ActivateFirstTab()
		{
			// With no tabs, nothing is registered.
			if (Tabs.Count > 0)
			{
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), "Selsania.Flux.UI.Controls.TabBlockJSStartup", string.Format("<script language=\"javascript\">{0}</script>", SetTabActiveScript(Tabs[0])));
			}
		}


		/// <summary>
		/// The saved state must be the two-element array built by SaveViewState: [base state, tabs
		/// state]. Any other length throws.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			object baseState = null;
			object tabsState = null;
			object[] allStates = null;

			// Check for a null state
			if (savedState != null)
			{
				// Convert the state to an object array
				allStates = (object[])savedState;

				// Check for a mismatched state
				if (allStates.Length != 2)
				{
					throw new ArgumentException(
						"Invalid viewstate!");
				}

				// Extract the object arrays
				baseState = allStates[0];
				// Tabs is only touched when the tabs saved some state, so a block with no tab
				// state keeps its markup tabs as parsed.
				tabsState = allStates[1];
			}

			// Call the LoadViewState method of the base class to
			// handle the original object array
			base.LoadViewState(baseState);

			// If we have some saved state, load it
			if(tabsState != null)
				Tabs.LoadViewState(tabsState);
		}

		/// <summary>
		/// Returns null when neither the base control nor the tabs have state, so nothing is stored
		/// for this control.
		/// </summary>
		protected override object SaveViewState()
		{
			// Save the state of the base class.
			object baseState = base.SaveViewState();
			object tabsState = null;
			object[] allStates;

			// Reads the field, not Tabs, so saving never creates an empty collection.
			if (_tabs != null)
			{
				tabsState = _tabs.SaveViewState();
			}

			// If both the base control and the tabs have no state,
			// do not bother to save the state.
			if((baseState != null) || (tabsState != null))
			{
				// Build an array from the base state and the tabs state.
				allStates = new Object[2];
				allStates[0] = baseState;
				allStates[1] = tabsState;

				// Return the full array of states.
				return allStates;
			}
			else
				return null;
		}


		// Start tracking view state changes, including the tabs
		protected override void TrackViewState()
		{
			// Tabs parsed from markup before this point begin tracking here; tabs added later are
			// tracked by the collection itself.
			base.TrackViewState();
			if(_tabs != null)
				_tabs.TrackViewState();

		}


	}

}
