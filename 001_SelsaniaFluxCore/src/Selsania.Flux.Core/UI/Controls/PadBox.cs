/*
 * Container control that renders its children inside a one-cell, full-width table whose cell
 * carries the control's CSS class. The class defaults to "pad10", and the PadBox stylesheet is
 * registered during init.
 */
using System;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{

    /// <summary>
    /// Wraps its content in a full width table cell using the padding css class.
    /// </summary>
    [ParseChildren(false)]
    public class PadBox : Base.BaseControl
    {

        protected override void OnInit(EventArgs e)
        {

            base.OnInit(e);

            // The default applies only when no CssClass was set in markup or code before init.
            if (CssClass == string.Empty)
                CssClass = "pad10";

            LoadClientStyleSheet("PadBox/PadBox.css", "Selsania.Core.Flux.UI.Controls.PadBox");

        }


        /// <summary>
        /// Overriding both tag methods replaces WebControl's usual outer span, so no ID, style or
        /// other attributes are written on the wrapper.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {

            writer.Write("<table cellspacing='0' border='0' cellpadding='0' width='100%'><tr><td class='{0}'>", CssClass);

        }


        public override void RenderEndTag(HtmlTextWriter writer)
        {

            writer.Write("</td></tr></table>");

        }

    }
}
