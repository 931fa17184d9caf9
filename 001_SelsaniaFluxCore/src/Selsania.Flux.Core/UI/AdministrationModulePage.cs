/*
 * Base page for the administration module. In OnInit it links the general stylesheet and, unless a
 * subclass turns it off, keeps the browser scroll position across postbacks in a hidden field. In
 * OnLoad it disables caching, optionally sends the user to the installer when the settings file is
 * missing, and checks the page's permission before letting Load handlers run. It also offers
 * helpers to read request values with defaults and to read and write per-user settings in the Flux
 * registry.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Selsania.Flux.Core.Services;
using Selsania.Flux.Core.Services.Security;
using Selsania.Flux.Core.Services.Errors;
using Selsania.Flux.Core.Services.FluxClient;
using Selsania.Flux.Core.Systems.Registry;

namespace Selsania.Flux.Core.UI
{
	/// <summary>
	/// Base class for the Administration Module pages
	/// </summary>
	public class AdministrationModulePage : System.Web.UI.Page
	{
		/// <summary>
		/// Markup for a red asterisk that pages can place beside required fields.
		/// </summary>
		public virtual string Required { get { return "<font color=red>*</font>"; }}

        /// <summary>
        /// The required permission to access this particular page
        /// </summary>
        public virtual string RequiredPermissionCode { get { return ""; }}

        /// <summary>
        /// When true, OnLoad redirects to the installer if ~/Settings/Flux.Config does not exist.
        /// </summary>
        public virtual bool CheckFluxConfiguredOnStart { get { return false; }}

        /// <summary>
        /// Scroll offsets as raw strings in x,y order; "0" until a request supplies them.
        /// </summary>
        private string _LastKnownScrollX = "0";
        private string _LastKnownScrollY = "0";

        /// <summary>
        /// Subclasses return false to skip scroll tracking entirely, including the script include
        /// and the hidden field.
        /// </summary>
        protected virtual bool HasScrollbarTracking { get { return true; }}
        protected string LastKnownScrollX { get { return _LastKnownScrollX; } }
        protected string LastKnownScrollY { get { return _LastKnownScrollY; } }

        protected void EnableScrollbarTracking()
        {
            // Called only for its side effect of making the page emit the standard postback
            // script; the returned reference is discarded.
            Page.ClientScript.GetPostBackEventReference(this, "");

            Page.ClientScript.RegisterClientScriptInclude(
                this.GetType(),
                "Selsania.Flux.Core.UI.AdministrationModulePage.SCROLLBARHIJACK",
                ClientHelper.GetFluxClientFile("ScrollRestorePage/HijackPostback.js")
            );

            //
            // Lets Handle Load

            if (!Page.IsPostBack)
            {
                // First request: the ScrollTo query value is split on commas, so "150,50,9" gives
                // x "150" and y "50"; a value with no comma throws, and the parts are not checked
                // as numbers.
                string ReqScroll = Request["ScrollTo"];
                if ((ReqScroll != null) && (ReqScroll != ""))
                {
                    // Valid Format:
                    // 150,50  (x,y)
                    string[] sScrollParExp = ReqScroll.Split(new char[] { ',' });
                    if (sScrollParExp.Length < 2) throw new Exception("INVALID ScrollTo URL Parameter");

                    _LastKnownScrollX = sScrollParExp[0];
                    _LastKnownScrollY = sScrollParExp[1];
                }
            }
            else
            {
                // Postback: the same x,y pair comes back in the hidden field registered below.
                string ControlScroll = Request["__SCROLLBARSTATE"];
                if ((ControlScroll != null) && (ControlScroll != ""))
                {
                    // Valid Format:
                    // 150,50  (x,y)
                    string[] sScrollParExp = ControlScroll.Split(new char[] { ',' });
                    if (sScrollParExp.Length < 2) throw new Exception("INVALID __SCROLLBARSTATE");

                    _LastKnownScrollX = sScrollParExp[0];
                    _LastKnownScrollY = sScrollParExp[1];
                }
            }

            //
            // Create scroll box

            Page.ClientScript.RegisterHiddenField(
                "__SCROLLBARSTATE",
                string.Format("{0},{1}", _LastKnownScrollX, _LastKnownScrollY)
            );

        }

		protected override void OnInit(EventArgs e)
		{

			base.OnInit(e);

            //
            // Include CSS - Must Appear Before control CSS Declarations

            Page.ClientScript.RegisterClientScriptBlock(
                this.GetType(),
                "StandardStylesheet",
                string.Format(
                    "<link rel=\"stylesheet\" href=\"{0}\" />",
                Page.ResolveClientUrl("~/admin/asset/style/GeneralStyle.css")));

            // Runs during init, so the scroll values are read from the request before any Load
            // handler uses LastKnownScrollX or LastKnownScrollY.
            if (HasScrollbarTracking)  EnableScrollbarTracking();
		}

		protected override void OnLoad(EventArgs e)
		{

            // Sent on every request, including ones that then fail the permission check.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);

            if (CheckFluxConfiguredOnStart)
            {
                // Checked before permissions, and Redirect with true ends the response so nothing
                // below runs.
                if (System.IO.File.Exists(Server.MapPath(@"~/Settings/Flux.Config")) == false)
                    Response.Redirect(@"~/admin/Setup/Install/default.aspx", true);
            }

            // The page's Load event is raised by base.OnLoad, so when the check fails, Page_Load
            // handlers in subclasses never run; RequiredPermissionCode is empty unless a subclass
            // overrides it.
            if (AdministrationSecurity.UserHasPermission(RequiredPermissionCode) == false)
            {
                ErrorService errors = new ErrorService();
                // Raised instead of base.OnLoad; what the response then shows is up to
                // ErrorService.
                errors.DoError(StandardError.NOT_AUTHORISED);
            }
            else
            {
                base.OnLoad(e);
            }

		}

        protected virtual string GetAttribute(string AttributeName, string DefaultValue)
        {
            string attrib = Request[AttributeName];
            // Missing and empty values both give the default; for example ?mode= returns
            // DefaultValue.
            if ((attrib == null) || (attrib == "")) return DefaultValue;
            return attrib;
        }

        protected virtual int GetAttribute(string AttributeName, int DefaultValue)
        {
            // The default travels as text and is parsed back, so a missing value returns
            // DefaultValue, and "12a" also falls back to it.
            string attrib = GetAttribute(AttributeName, DefaultValue.ToString());
            try
            {
                return int.Parse(attrib);
            }
            catch 
            {
                return DefaultValue;
            }
        }

        protected virtual int UserSetting(string Key, int Default)
        {
            // Two-argument overloads read from the /General branch under the current user's root;
            // three-argument ones take the branch explicitly.
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            return reg.GetKey(Key, Default);
        }

        protected virtual int UserSetting(string Branch, string Key, int Default)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            return reg.GetKey(Key, Default);
        }

        protected virtual bool UserSetting(string Key, bool Default)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            return reg.GetKey(Key, Default);
        }

        protected virtual bool UserSetting(string Branch, string Key, bool Default)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            return reg.GetKey(Key, Default);
        }

        protected virtual string UserSetting(string Key, string Default)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            return reg.GetKey(Key, Default);
        }

        protected virtual string UserSetting(string Branch, string Key, string Default)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            return reg.GetKey(Key, Default);
        }

        protected virtual void SetUserSetting(string Key, int Value)
        {
            // Each call creates its own FluxRegistry for the branch and sets one key.
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            reg.SetKey(Key, Value);
        }

        protected virtual void SetUserSetting(string Branch, string Key, int Value)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            reg.SetKey(Key, Value);
        }

        protected virtual void SetUserSetting(string Key, bool Value)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            reg.SetKey(Key, Value);
        }

        protected virtual void SetUserSetting(string Branch, string Key, bool Value)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            reg.SetKey(Key, Value);
        }

        protected virtual void SetUserSetting(string Key, string Value)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, @"/General");
            reg.SetKey(Key, Value);
        }

        protected virtual void SetUserSetting(string Branch, string Key, string Value)
        {
            FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.CURRENT_USER, Branch);
            reg.SetKey(Key, Value);
        }

        private AdministrationSecuritySession CacheCurrentUser = null;
        private bool LoadedCacheCurrentUser = false;

        /// <summary>
        /// Returns the session from AdministrationSecurity.GetSession(); CMSWFEditForm uses its
        /// PK_ID as the saving user.
        /// </summary>
        protected AdministrationSecuritySession CurrentUser
        {
            get
            {
                if (LoadedCacheCurrentUser == false) 
                        CacheCurrentUser = AdministrationSecurity.GetSession();

                return CacheCurrentUser;
            }
        }
	}
}
