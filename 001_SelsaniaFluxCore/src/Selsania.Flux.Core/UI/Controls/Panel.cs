/*
 * Renders only its children: the empty overrides drop the Panel's wrapping opening and closing
 * tags.
 */
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{
    public class Panel : System.Web.UI.WebControls.Panel
    {
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
        }
  }
}
