using System;
using System.Web.UI;
using Selsania.Flux.Core.Services.FluxClient;
using Selsania.Flux.Core.UI.Controls.Base;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// Represents a section with an optional title bar
    /// and footer.
    /// </summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class Section : BaseControl
    {
        /// <summary>
        /// Gets or sets the title of this section
        /// </summary>
        [System.ComponentModel.Category("Display")]
        [System.ComponentModel.Description("Specified the header text for the collapsable section")]
        public string Title
        {
            get
            {
                // The title lives in ViewState so it survives postbacks; an unset title reads as
                // empty, which later suppresses the title bar.
                string c = (string)ViewState["Txt"];
                if (c == null) return string.Empty;
                return c;
            }
            set
            {
                ViewState["Txt"] = value;
            }
        }

        /// <summary>
        /// Renders the title bar, if a title is set, and the
        /// opening element of the content area
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // With an empty title only the content DIV is opened, so RenderEndTag's single closing
            // DIV matches in both branches.
            if (Title != "")
            {
                // Render the title bar using the client images.
                string img = ClientHelper.GetFluxClientFile("Section/Img/panelTile.jpg");
                // The content area's id is the ClientID plus "_Area"; a ClientID of "sec1" gives
                // "sec1_Area".
                string sid = this.ClientID + "_Area";
                string imageurl = string.Format("<img src='{0}' align='absmiddle'/>", Page.ResolveUrl(img));

                writer.Write("<DIV CLASS='SEC_TITLEAREANOCLICK'>");
                writer.Write("<table width='100%' cellspacing=0 cellpadding=0 border=0>");
                writer.Write("<tr>");
                // The writer formats like string.Format: {0} is the title and {1} the resolved
                // tile image used as the cell background.
                writer.Write("<td width='100%' background='{1}' class='SEC_TITLEAREA'>{0}</td>", Title, Page.ResolveUrl(img));
                writer.Write("<td align=right background='{1}' class='SEC_TITLEAREAIMAGE'>{0}</td>", imageurl, Page.ResolveUrl(img));
                writer.Write("</tr></table></DIV>");
                writer.Write("<DIV ID='{0}' NAME='{0}'>", sid);
            } else {
                string sid = this.ClientID + "_Area";
                writer.Write("<DIV ID='{0}' NAME='{0}'>", sid);
            }
        }

        public bool WithFooter
        {
            get
            {
                object c = ViewState["foot"];
                // The footer is shown by default until WithFooter is set to false.
                if (c == null) return true;
                return (bool)c;
            }
            set
            {
                ViewState["foot"] = value;
            }
        }

        /// <summary>
        /// Renders the optional footer and the closing
        /// element of the content area
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (WithFooter)
            {
                string fimg = ClientHelper.GetFluxClientFile("Section/Img/panelFooterTile.jpg");
                writer.Write("<table width='100%' height='5' cellspacing='0' cellpadding='0' border='0'>");
                writer.Write("<tr><td width='100%' height='5' background='{0}'><img src='{0}' width='10' height='5' alt='' border='0'/></td></tr>", fimg);
                writer.Write("</table>");
            }
            // Always written, closing the content DIV opened in either branch of RenderBeginTag.
            writer.Write("</DIV>");
        }

        protected override void OnInit(EventArgs e)
        {
            // Base initialisation runs before this control's stylesheet is registered.
            base.OnInit(e);
            LoadClientStyleSheet("Section/Section.css", "Selsania.Flux.Core.UI.Controls.Section");
        }
    }

}
