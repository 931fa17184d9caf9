/*
 * Base for admin pages that show one content item and require the "FluxCMSAccess" permission code.
 * On the first request, Page_Load reads the ID and TaskID attributes into view state and looks the
 * item up through ContentManager. It then either passes the item to LoadContent, which subclasses
 * override, or calls GoBack, which redirects to the task pad.
 */
using System;

using Selsania.Flux.Core.Systems;
using Selsania.Flux.Core.Systems.Audit;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.UI.CMS
{
	public abstract class CMSWFViewForm : AdministrationModulePage
	{
	
		public override string RequiredPermissionCode
		{
			get
			{
				return "FluxCMSAccess";
			}
		}

		protected int ContentID
		{
			get
			{
				// Both IDs are kept in ViewState so they survive postbacks, on which Page_Load
				// does not reload them; -1 means unset.
				object o = ViewState["CID"];
				if (o==null) return -1;
				return (int)o;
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
				object o = ViewState["TID"];
				if (o==null) return -1;
				return (int)o;
			}
			set
			{
				ViewState["TID"] = value;
			}
		}


		protected void Page_Load(object sender, EventArgs e)
		{
			if(!Page.IsPostBack) 
			{
				this.ContentID = this.GetAttribute("ID", -1);
				this.TaskID = this.GetAttribute("TaskID", -1);

				ContentManager cm = new ContentManager(true);
				ContentObject o = cm.AdxGetByID(this.ContentID);
				if (o==null) GoBack();
				else LoadContent(o);
			}
		}

		protected virtual void GoBack()
		{
			// Passing true ends the response, so no code after the GoBack call runs.
			Response.Redirect("~/admin/menu/taskpad.aspx", true);
		}

		protected virtual void LoadContent(ContentObject load)
		{
		}
	}
}
