using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.Audit.Quick;


namespace Selsania.Flux.Core.UI.CMS
{
	/// <summary>
	/// This is the base class for a CMS content type form
	/// - basically just handles the standard chores of create, modify and cancel
	/// </summary>
	public abstract class CMSContentForm : AdministrationModulePage
	{
		public override string RequiredPermissionCode
		{
			get
			{
				return "FluxCMSAccess";
			}
		}
	
		/// <summary>
		/// Type code stamped on content this form creates.
		/// </summary>
		protected abstract string FormTypeCode{ get; }
		
		protected int ParentID
		{
			get
			{
				object o = ViewState["PID"];
				if( o == null ) return -1;
				return (int) o;
			}
			set
			{
				ViewState["PID"] = value;
			}
		}
		
		protected int ContentID
		{
			get
			{
				object o = ViewState["CID"];
				if( o == null ) return -1;
				return (int) o;
			}
			set
			{
				ViewState["CID"] = value;
			}
		}
		
		protected void Page_Load(object sender, EventArgs e) 
		{
			if( !Page.IsPostBack )
			{
				ContentID = GetAttribute("ContentID", -1);
				ParentID = GetAttribute("ParentID", -1);	
			}
			
			// Runs on every request, and before LoadContent, so form controls exist both for the
			// first load and for postbacks.
			SetupForm( ContentID, ParentID );
		
			if( !Page.IsPostBack )
			{
				if( ContentID != -1 )
				{
					ContentManager cm = new ContentManager(true);
					ContentObject obj = cm.AdxGetByID( ContentID );
					// An id that no longer resolves switches the form to create mode under
					// ParentID.
					if( obj == null ) ContentID = -1; else LoadContent( obj );
				}
			}
		}
		
		protected virtual void GoBack( bool reload )
		{
			int showID = ContentID;
			if( showID == -1 ) showID = ParentID;
			
			string url = string.Format("~/admin/private/cms/main/content.aspx?selectID={0}{1}",
									   showID,
									   (reload ? "&reload=true" : ""));
			Response.Redirect( url, true );
		}

		protected void btnSave_Click(object sender, EventArgs e)
		{
			if( !Page.IsValid ) return;
			
			ContentManager cm = new ContentManager(true);
			
			// ContentID -1 means create new content under ParentID. Any other value edits that
			// item.
			if( ContentID == -1 )
			{
				ContentObject save = new ContentObject( FormTypeCode, ParentID, CurrentUser.PK_ID );
				SaveContent( ref save );
				cm.Save(save, CurrentUser.PK_ID);
				
				QuickAudit.RaiseInformation(new AuditUser(), "Flux", "Content Manager",
					"created content {0}", save.NodeTitle);
			}
			else
			{
				ContentObject save = cm.AdxGetByID( ContentID );
				
				// Response.Redirect with endResponse true ends the request, so each failed check
				// stops the save. The item must exist, be checked out, and be checked out to the
				// current user.
				if( save == null ) GoBack(false);
				if( save.WorkflowStatus != ContentObjectStatus.CHECKEDOUT ) GoBack(false);
				if( save.FK_CheckedOutTo != CurrentUser.PK_ID ) GoBack(false);
				SaveContent( ref save );
				cm.Save(save, CurrentUser.PK_ID );
				
				QuickAudit.RaiseInformation(new AuditUser(), "Flux", "Content Manager",
					"modified content {0}", save.NodeTitle);
			}
			
			// reload=true tells the content page to refresh after a save. Cancel returns without
			// it.
			GoBack( true );
		}
		
		protected void btnCancel_Click(object sender, EventArgs e) 
		{
			GoBack( false );
		}

		/// <summary>
		/// - this only loads when you are modifying existing content
		/// - this should dump out to the form controls the current info...
		/// </summary>
		protected virtual void LoadContent( ContentObject load )
		{
		}
		
		/// <summary>
		/// - fetch current values from the form controls, then save!
		/// </summary>
		protected virtual void SaveContent( ref ContentObject save )
		{
		}
		
		/// <summary>
		/// Called to load form specific controls
		/// </summary>
		protected virtual void SetupForm( int ContentID, int ParentID )
		{
		}
	}
}
