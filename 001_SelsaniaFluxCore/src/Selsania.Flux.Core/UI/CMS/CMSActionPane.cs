/*
 * Base page for CMS action screens that require the FluxCMSAccess permission. It reads ContentID
 * and ParentID from the request attributes on first load, keeps them in ViewState across
 * postbacks, and GoBack uses them to return to the content tree.
 */
using System;
using System.Data.SqlClient;


namespace Selsania.Flux.Core.UI.CMS
{
	/// <summary>
	/// A merging of both configurable contentaction page and the conditionaction page
	/// </summary>
	public class CMSActionPane : AdministrationModulePage
	{
		public override string RequiredPermissionCode { get { return "FluxCMSAccess"; } }

		protected int ParentID
		{
			get
			{
				object o = ViewState["PID"];
				if (o == null) return -1;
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
				if (o == null) return -1;
				return (int) o;
			}
			set
			{
				ViewState["CID"] = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!Page.IsPostBack)
			{	
				// set the ContentID and ParentID
				this.ContentID = GetAttribute("ContentID", -1);
				this.ParentID = GetAttribute("ParentID", -1);
			}

			base.OnLoad (e);
		}

		protected virtual void GoBack() { GoBack(false); }
		protected virtual void GoBack(bool reload)
		{
			int id = this.ContentID;
			// -1 marks an absent id, so without a content item the parent is selected; for
			// example, ContentID -1, ParentID 12 and reload true give
			// content.aspx?selectID=12&reload=true.
			if (id == -1) id = this.ParentID;
			string url = String.Format("~/admin/private/cms/main/content.aspx?selectID={0}{1}", id.ToString(), (reload ? "&reload=true" : "") );
			Response.Redirect( url, true );
		}
	}
}
