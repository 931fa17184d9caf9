/*
 * Abstract admin page, gated by the FluxCMSAccess permission code, that shows one stored version
 * of a content item. On the first request it reads ContentID and VersionID and keeps them in
 * ViewState for postbacks. It then loads that version and passes it to LoadContent, which
 * subclasses override. Postbacks load nothing, and neither does a version that cannot be found.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Selsania.Flux.Core.Systems.CMS;

namespace Selsania.Flux.Core.UI.CMS {
	public abstract class CMSHistoryView : AdministrationModulePage {
		public override string RequiredPermissionCode {
			get {
				return "FluxCMSAccess";
			}
		}
		protected int VersionID {
			get {
				object o = ViewState["VID"];
				if (o==null) return -1;
				return (int) o;
			}
			set {
				ViewState["VID"] = value;
			}
		}
		protected int ContentID {
			get {
				object o = ViewState["CID"];
				if (o==null) return -1;
				return (int) o;
			}
			set {
				ViewState["CID"] = value;
			}
		}
		protected void Page_Load(object sender, EventArgs e) {
			if(!Page.IsPostBack) {
				ContentID = GetAttribute("ContentID", -1);
				VersionID = GetAttribute("VersionID", -1);
				ContentManager cm = new ContentManager();
				ContentObject cobj = cm.AdxGetByIDAndVersion(ContentID, VersionID);
				if(cobj != null)
					LoadContent(cobj);
			}
		}
		protected virtual void LoadContent(ContentObject load) {
		}
	}
}
