/*
 * Wraps a link, a caption and the owning page as a menu entry. The URL is resolved against that
 * page, and the target is always the name "application".
 */
using System;
using System.Web.UI;

namespace Selsania.Flux.Core.Systems.UI.Menus
{
    /// <summary>
    /// An IMenuEntry that links to a page opened in the application target.
    /// </summary>
    public class MenuApplicationLink : IMenuEntry
    {
        private String _HREF = "";
        private String _Caption = "";
        private Page _Owner = null;

        public MenuApplicationLink(Page owner, String href, String caption)
        {
            _HREF = href;
            _Caption = caption;
            _Owner = owner;
        }

        #region IMenuEntry Members

        public String NavigateUrl
        {
            get
            {
                // The URL is resolved on every read, so a "~/" path becomes relative to the
                // application root. A null owner page fails here, not in the constructor.
                return _Owner.ResolveUrl(_HREF);
            }
        }

        public String Text
        {
            get { return _Caption; }
        }

        public String Target
        {
            get
            {
                return "application";
            }
        }
        #endregion
    }
}
