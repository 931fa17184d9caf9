using System;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{
	/// <summary>
	/// A two-color, 10px/10px colored box control
	/// </summary>
	[ParseChildren(false)]
    public class ShadePadBox : Flux.Core.UI.Controls.Base.BaseControl
    {
		/// <summary>
		/// Gets or sets whether to use a DIV or a table. Default class for DIV is "shadepadboxdiv"
		/// </summary>
		public bool UseDIV
		{
			get
			{
                object o = ViewState["UseDIV"];
				// With no ViewState value, the default is the table layout.
				if (o == null) return false;
				return (bool)o;
            }
            set
            {
                ViewState["UseDIV"] = value;
            }
        }

        /// <summary>
        /// Overrides System.Web.UI.Control.OnInit(EventArgs)
        /// </summary>
        /// <param name="e">A System.EventArgs object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The default class is applied only when none was set. Markup attributes are set
            // before OnInit, so a class given in markup is kept.
            if (CssClass == String.Empty) CssClass = "pad10shade";
            // The stylesheet is registered for both the DIV and the table layouts.
            LoadClientStyleSheet("ShadePadBox/ShadePadBox.css", "Selsania.Flux.Core.UI.Controls.ShadePadBox");
        }

        /// <summary>
        /// Overrides the base RenderBeginTag(HtmlTextWriter)
        /// </summary>
        /// <param name="writer">The HtmlTextWriter that represents the output stream to render HTML content on the Web page.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
			if (UseDIV)
			{
                // DIV mode writes only CssClass, and Height is ignored.
                writer.Write("<div class='{0}'>", CssClass);
			}
			else
			{
				string height = "";
				// A height attribute is added only when Height is set. For example, Height 200px
				// writes "height='200px'".
				if (Height != System.Web.UI.WebControls.Unit.Empty)
                    height = string.Format("height='{0}'", Height.ToString());
                writer.Write("<table width='100%' {1} cellspacing='0' cellpadding='0' border='0'><tr><td class='{0}' valign='top'>", CssClass, height);
			}
        }

        /// <summary>
        /// Overrides the base RenderEndTag(HtmlTextWriter)
        /// </summary>
        /// <param name="writer">The HtmlTextWriter that represents the output stream to render HTML content on the Web page.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
			// This branch must match RenderBeginTag. UseDIV must not change between the two calls,
			// or the tags will not pair.
			if (UseDIV)
			{
                writer.Write("</div>");
			}
			else
			{
				writer.Write("</td></tr></table>");
			}
        }
	}
}
