/*
 * Base for pages that edit one content item inside a workflow task. The first request reads ID and
 * TaskID from the query string into view state and hands the fetched item to LoadContent. The
 * update button re-fetches the item, lets SaveContent copy form values into it, saves it as the
 * current user and writes an audit entry.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.UI;
using Selsania.Flux.Core.Systems.Audit.Quick;

namespace Selsania.Flux.Core.UI.CMS
{
	/// <summary>
	/// Base form for editing content as part of a workflow task.
	/// </summary>
	public abstract class CMSWFEditForm : AdministrationModulePage
	{
        public override string RequiredPermissionCode { get { return "FluxCMSAccess"; } }

        protected int ContentID
        {
            get
            {
                // Kept in view state so the ID survives postbacks; -1 means never set.
                object val = ViewState["CID"];
                if (val == null) return -1;
                return (int)val;
            }
            set
            {
                ViewState["CID"] = value;
            }
        }

        protected int TaskID
        {
            get
            {
                object val = ViewState["TID"];
                if (val == null) return -1;
                return (int)val;
            }
            set
            {
                ViewState["TID"] = value;
            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                ContentID = GetAttribute("ID",-1);
                TaskID = GetAttribute("TaskID",-1);

                ContentManager manager = new ContentManager(true);
                ContentObject obj = manager.AdxGetByID(ContentID);
                // When no item comes back, GoBack sends the user to the task pad instead of
                // loading an empty form.
                if (obj == null) GoBack();
                else LoadContent(obj);
            }
                
        }

        protected virtual void GoBack()
        {
            Response.Redirect(@"~/admin/menu/taskpad.aspx", true);
        }

        protected void btnUpdate_Click(object sender, System.EventArgs e)
        {
            // Stops when any validator on the page failed.
            if (!Page.IsValid) return;
            ContentManager manager = new ContentManager(true);
            // Fetched fresh rather than kept from the first load, so SaveContent works on the
            // stored item.
            ContentObject obj = manager.AdxGetByID(ContentID);
            if (obj == null)
                GoBack();

            SaveContent(ref obj);

            manager.Save(obj, CurrentUser.PK_ID);

            QuickAudit.RaiseInformation(new AuditUser(), "Flux", "Content Manager", "modified content during workflow {0}", obj.NodeTitle);
        }

        protected virtual void LoadContent(ContentObject load)
        {
        }

        protected virtual void SaveContent(ref ContentObject save)
        {
        }
	}
}
