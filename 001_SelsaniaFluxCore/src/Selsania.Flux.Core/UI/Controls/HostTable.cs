/*
 * Web control that wraps its child content in a borderless one-cell table, replacing its own begin
 * and end tags with the table's opening and closing markup. ParseChildren(false) makes nested
 * markup into child controls rendered inside the cell, and OnInit registers the control's
 * stylesheet after base initialisation.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Selsania.Flux.Core.UI.Controls.Base;

namespace Selsania.Flux.Core.UI.Controls
{
	[ParseChildren(false)] 
	public class HostTable : BaseControl
	{
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			this.RenderOpenTable(writer);
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
			this.RenderCloseTable(writer);
		}

		/// <summary>
		/// Width defaults to 100% when unset; height is written only when it is set.
		/// </summary>
		protected virtual void RenderOpenTable(HtmlTextWriter writer)
		{
			string wstr = "";
			string hstr = "";
			if (this.Width != Unit.Empty)
				wstr = " width='" + this.Width.ToString() + "'";
			else
				wstr = " width='100%'";
			if (this.Height != Unit.Empty)
				hstr = " height='" + this.Height.ToString() + "'";

			writer.Write("<table cellspacing=0 cellpadding=0 border=0{0}{1}>", wstr, hstr);
			writer.Write("<tr><td width='100%' height='100%' valign='top' class='HostPaneContent'>");
		}

		protected virtual void RenderCloseTable(HtmlTextWriter writer)
		{
			writer.Write("</td></tr></table>");
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
			this.LoadClientStyleSheet("HostTable/HostTable.css", "Selsania.Flux.Core.UI.Controls.HostTable");
		}
	}
}
