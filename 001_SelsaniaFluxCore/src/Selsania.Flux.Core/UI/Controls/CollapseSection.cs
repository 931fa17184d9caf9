using System;
using System.Web.UI;
using Selsania.Flux.Core.UI.Controls.Base;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// A section with a title bar that shows or hides (collapses) its child controls when clicked.
    /// </summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class CollapseSection : BaseControl
    {
        /// <summary>
        /// Gets or sets the title of this section
        /// </summary>
        public string Title
        {
            get
            {
                string c = (string)ViewState["Txt"];
                if (c == null) return string.Empty;
                return c;
            }
            set
            {
                ViewState["Txt"] = value;
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            string sid = this.ClientID + "_Area";
            writer.Write("<DIV CLASS='SEC_TITLEAREA' STYLE='cursor:pointer;' onclick=\"var a=document.getElementById('{0}'); a.style.display = (a.style.display == 'none') ? '' : 'none';\">{1}</DIV>", sid, Title);
            writer.Write("<DIV ID='{0}'>", sid);
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            writer.Write("</DIV>");
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            LoadClientStyleSheet("Section/Section.css", "Selsania.Flux.Core.UI.Controls.CollapseSection");
        }
    }
}
