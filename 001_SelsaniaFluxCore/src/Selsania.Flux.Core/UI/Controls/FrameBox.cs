/*
 * Renders a PanelBox whose centre row holds an IFRAME showing a configurable URL, and pairs it
 * with a client-side __FrameBox object. Its settings live in ViewState, so they survive postbacks.
 * OnInit registers the FrameBox script. Rendering writes the frame inside the panel, then writes
 * the script that creates the object after the panel's end tag.
 */
using System;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// Nested markup is treated as child controls, not as property values.
    /// </summary>
    [ParseChildren(false)]
    public class FrameBox : PanelBox
    {
        /// <summary>
        /// Defines and sets if we are allowing the browser to render scroll bars.
        /// </summary>
        public bool AllowScroll
        {
            get
            {
                // An unset value means scrolling is allowed.
                object o = this.ViewState["as"];
                if (o == null) return true;
                return (bool)o;
            }
            set
            {
                this.ViewState["as"] = value;
            }
        }

        /// <summary>
        /// Defines and sets the internal URL to render in the IFRAME.
        /// </summary>
        public string URL
        {
            get
            {
                string url = (string)this.ViewState["ur"];
                return url == null ? String.Empty : url;
            }
            set
            {
                this.ViewState["ur"] = value;
            }
        }

        protected override void RenderCenterRowStart(HtmlTextWriter writer)
        {
            base.RenderCenterRowStart(writer);

            //render IFRAME
            string scrolling = "auto";
            // Gives "no" when scrolling is off. Otherwise it gives "yes" for browsers reported as
            // "IE" and "auto" for all others.
            if (!AllowScroll) scrolling = "no";
            else if (Page.Request.Browser.Browser == "IE") scrolling = "yes";

            // The frame's id and name are ClientID plus "Frame". URL goes through ResolveUrl so
            // that "~/" paths work, and an empty URL gives an empty src.
            writer.Write("<iframe id=\"{0}\" name=\"{0}\" framepadding=\"0\" frameborder=\"0\" scrolling=\"{2}\" noresize=\"true\" src=\"{1}\" style=\"height:100%;width:100%;border:none;\"></iframe>", ClientID + "Frame", Page.ResolveUrl(URL), scrolling);

        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            base.RenderEndTag(writer);

            //render client js initialisation method
            writer.Write("<script language='javascript'>");
            // Creates a global variable named ClientID plus "JS". The script comes after the end
            // tag, so the panel markup, frame included, already exists when it runs.
            writer.Write("var {0}JS = new __FrameBox('{0}');", this.ClientID);
            writer.Write("</script>");
        }

        protected override void OnInit(EventArgs e)
        {
 	        base.OnInit(e);
            LoadClientScript("FrameBox/FrameBox.js", "Selsania.Flux.Core.UI.Controls.FrameBox");
        }

    }
}
