/*
 * Draws a framed panel as nested HTML tables of image tiles around its child content.
 * RenderBeginTag writes the outer table, the top row and the start of the centre row; the children
 * render next, and RenderEndTag closes those tags in reverse order. OnInit registers the panel's
 * stylesheet.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Selsania.Flux.Core.UI.Controls
{
	/// <summary>
	/// ParseChildren(false) makes nested markup into child controls, which render between
	/// RenderBeginTag and RenderEndTag inside the content cell.
	/// </summary>
	[ParseChildren(false)]
	public class PanelBox : Base.BaseControl
	{
		public string Title {
			get {
				string s = (string) ViewState["title"];
				return s == null ? String.Empty : s;
			}
			set {
				ViewState["title"] = value;
			}
		}

		private string _ClientImages = "";
		private string ClientImages
		{
			get
			{
				// The prefix is resolved on first use and reused for every tile in the render;
				// each image URL is this prefix followed directly by a file name.
				if (_ClientImages == "")
					_ClientImages = Core.Services.FluxClient.ClientHelper.GetFluxClientFile("PanelBox/Img/");
				return _ClientImages;
			}
		}

		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			RenderOpenTable(writer);
			RenderTopRow(writer);

			// The centre row is opened here and closed in RenderEndTag, so an override of either
			// half must keep the tr, td and inner table tags balanced with the other half.
			RenderCenterRowStart(writer);
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
			RenderCenterRowEnd(writer);
			RenderBottomRow(writer);
			RenderCloseTable(writer);
		}

		protected virtual void RenderCenterRowStart(HtmlTextWriter writer)
		{
			// The content row spans the three outer columns and nests a table of a 2-pixel left
			// tile, the stretching content cell and a 7-pixel right tile.
			writer.Write("<tr><td colspan='3' height='100%'>");
			writer.Write("<table width='100%' height='100%' cellspacing='0' cellpadding='0' border='0'>");
			writer.Write("<tr>");
			writer.Write("  <td width='2' background='{0}{1}'><img src='{0}{1}' width='2' height='3' alt='' border='0'/></td>", this.ClientImages, "paneLeftTile.jpg");
			writer.Write(" <td width='100%' height='100%' valign='top' class='PaneContent'>");
		}

		protected virtual void RenderCenterRowEnd(HtmlTextWriter writer)
		{
			writer.Write(" </td>");
			writer.Write("<td width='7' background='{0}{1}'><img src='{0}{1}' width='7' height='3' alt='' border='0'/></td>", this.ClientImages, "paneRightTile.jpg");
			writer.Write("</tr>");
			writer.Write("</table>");
			writer.Write("</td></tr>");
		}

		protected virtual void RenderOpenTable(HtmlTextWriter writer)
		{
			string w = "";
			string h = "";
			// Width and height are written only when they are set; a Width of 300 pixels writes
			// width='300px'. ID and NAME both take the ClientID.
			if (this.Width != Unit.Empty) w = " width='" + this.Width.ToString() + "'";
			if (this.Height != Unit.Empty) h = " height='" + this.Height.ToString() + "'";
			writer.Write("<table ID='{2}' NAME='{2}' cellspacing=0 cellpadding=0 border=0{0}{1}>", w, h, this.ClientID);
		}

		protected virtual void RenderCloseTable(HtmlTextWriter writer)
		{
			writer.Write("</table>");
		}

		protected virtual void RenderTopRow(HtmlTextWriter writer)
		{
			// With a title, the top row is 25 pixels tall and the title cell's id is the ClientID
			// plus Title; without one, a slim 11-pixel row of tiles is drawn.
			if (this.Title != string.Empty)
			{
				writer.Write("<tr>");
				writer.Write(" <td width='13' height='25'><img src='{0}{1}' width='13' height='25' alt='' border='0'/></td>", this.ClientImages, "paneTopLeft.jpg");
				writer.Write(" <td width='100%' ID='{3}' height='25' class='PaneTitleBar' align='left' background='{0}{1}'>{2}</td>", this.ClientImages, "paneTopTile.jpg", this.Title, this.ClientID + "Title");
				writer.Write(" <td width='12' height='25'><img src='{0}{1}' width='12' height='25' alt='' border='0'/></td>", this.ClientImages, "paneTopRight.jpg");
				writer.Write("</tr>");
			}
			else
			{
				writer.Write("<tr>");
				writer.Write(" <td width='13' height='11'><img src='{0}{1}' width='13' height='11' alt='' border='0'/></td>", this.ClientImages, "paneTopLeftNoTitle.jpg");
				writer.Write(" <td width='100%' height='11' class='PaneTitleBar' background='{0}{1}'><img src='{0}{1}' width='10' height='11' alt='' border='0'/></td>", this.ClientImages, "paneTopTileNoTitle.jpg");
				writer.Write(" <td width='12' height='11'><img src='{0}{1}' width='12' height='11' alt='' border='0'/></td>", this.ClientImages, "paneTopRightNoTitle.jpg");
				writer.Write("</tr>");
			}
		}

		protected virtual void RenderBottomRow(HtmlTextWriter writer)
		{
			//render the bottom of the pane
			writer.Write("<tr>");
			writer.Write(" <td width='13' height='7'><img src='{0}{1}' width='13' height='7' alt='' border='0'/></td>", this.ClientImages, "paneBottomLeft.jpg");
			writer.Write(" <td width='100%' height='7' background='{0}{1}'><img src='{0}{1}' width='2' height='7' alt='' border='0'/></td>", this.ClientImages, "paneBottomTile.jpg");
			writer.Write(" <td width='12' height='7'><img src='{0}{1}' width='12' height='7' alt='' border='0'/></td>", this.ClientImages, "paneBottomRight.jpg");
			writer.Write("</tr>");
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			LoadClientStyleSheet("PanelBox/PanelBox.css", "Selsania.Flux.Core.UI.Controls.PanelBox");
		}
	}
}
