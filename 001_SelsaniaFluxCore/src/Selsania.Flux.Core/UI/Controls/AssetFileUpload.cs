using System;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Selsania.Flux.Core.UI.Controls.Base;
using Selsania.Flux.Core.Services;
using Selsania.Flux.Core.Services.FluxClient;

using Selsania.Flux.Core.Services.FileSystem;

namespace Selsania.Flux.Core.UI.Controls
{
	/// <summary>
	/// A webcontrol to allow users to pick files from the asset folder
	/// </summary>
	[System.Web.UI.ValidationProperty("Filename")]
	public class AssetFileUpload : BaseControl, INamingContainer, IPostBackDataHandler {
		/// <summary>
		/// Gets or sets a value indicating whether [overwrite files].
		/// </summary>
		/// <value><c>true</c> if [overwrite files]; otherwise, <c>false</c>.</value>
		public bool OverwriteFiles {
			// When a view state entry is unset, all the flags default to true except CanPreview,
			// which defaults to false.
			get {
				object o = ViewState["OverwriteFiles"];
				if (o == null)
					return true;
				return (bool) o;
			}
			set {
				ViewState["OverwriteFiles"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AssetFileUpload"/> can select a file.
		/// </summary>
		/// <value><c>true</c> if can select; otherwise, <c>false</c>.</value>
		public bool CanSelect {
			get {
				object o = ViewState["CanSelect"];
				if (o == null)
					return true;
				return (bool) o;
			}
			set {
				ViewState["CanSelect"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AssetFileUpload"/> can clear the file.
		/// </summary>
		/// <value><c>true</c> if can clear; otherwise, <c>false</c>.</value>
		public bool CanClear {
			get {
				object o = ViewState["CanClear"];
				if (o == null)
					return true;
				return (bool) o;
			}
			set {
				ViewState["CanClear"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AssetFileUpload"/> can preview the file
		/// </summary>
		/// <value><c>true</c> if can preview; otherwise, <c>false</c>.</value>
		public bool CanPreview {
			get {
				object o = ViewState["CanPreview"];
				if (o == null)
					return false;
				return (bool) o;
			}
			set {
				ViewState["CanPreview"] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AssetFileUpload"/> can upload a file.
		/// </summary>
		/// <value><c>true</c> if can upload; otherwise, <c>false</c>.</value>
		public bool CanUpload {
			get {
				object o = ViewState["CanUpload"];
				if (o == null)
					return true;
				return (bool) o;
			}
			set {
				ViewState["CanUpload"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the upload location.
		/// </summary>
		/// <value>The upload location.</value>
		public string UploadLocation {
			// Virtual path, mapped with Server.MapPath on upload. A trailing slash is optional.
			get {
				object o = ViewState["UploadLocation"];
				if (o == null)
					return "~/assets";
				return (string) o;
			}
			set {
				ViewState["UploadLocation"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the location of the select.
		/// </summary>
		/// <value>The location of the select.</value>
		public string SelectLocation {
			get {
				object o = ViewState["SelectLocation"];
				if (o == null)
					return "~/assets";
				return (string) o;
			}
			set {
				ViewState["SelectLocation"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename {
			get {
				object o = ViewState["Filename"];
				if (o == null)
					return "";
				return (string) o;
			}
			set {
				ViewState["Filename"] = value;
				
				// The child controls are null until CreateChildControls has run. Once they exist,
				// the visible text and the posted hidden value are kept in step with Filename.
				if (SelectedText != null)
					SelectedText.Text = value; 
				if (SelectedFile != null)
					SelectedFile.Value = value;
			}
		}

		/// <summary>
		/// Renders the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		protected override void Render(HtmlTextWriter writer) {
			// Only the children are rendered, so the control adds no outer tag of its own. The
			// main DIV carries ClientID instead.
			foreach (Control ctrl in Controls)
				ctrl.RenderControl(writer);
		}

		/// <summary>
		/// Handles the OnPreRender event of the control.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);

			// Makes LoadPostData run on every postback, even though no posted field is named
			// exactly after UniqueID.
			Page.RegisterRequiresPostBack(this);
			
			System.Web.UI.HtmlControls.HtmlForm frm = Page.Form;
			// Browsers only send file contents with multipart encoding. An encoding already set on
			// the form is left alone.
			if ((frm != null) && (frm.Enctype.Length == 0))
				frm.Enctype = "multipart/form-data";
			
			LoadClientScript("AssetFileUpload/afu.js", "Selsania.Flux.Core.UI.Controls.AssetFileUploadJS");
			LoadClientStyleSheet("AssetFileUpload/afu.css", "Selsania.Flux.Core.UI.Controls.AssetFileUploadCSS");
			
			BuildPreviewScript();
		}
		
		protected void BuildPreviewScript()
		{
			string previewScript = "";
			previewScript += "function AFU_Preview( fid )";
			previewScript += "{";
			previewScript += "	var ctrlValue = document.getElementById( fid + \"_value\" );";
			previewScript += "	if( ctrlValue == null ) return false;";
			previewScript += "	if( ctrlValue.value == \"\" ) return false;";
			// Turns an app-relative value into a browser path, e.g. "~/assets/a.gif" becomes
			// "/site/assets/a.gif" when "~/" resolves to "/site/". A JavaScript string replace
			// changes only the first match.
			previewScript += string.Format("	var v = ctrlValue.value.replace(\"~/\", \"{0}\");",
				Page.ResolveUrl("~/"));
			previewScript += "	var w = window.open(v, \"view\", \"width=400, height=400, resizable=yes\", true);";
			previewScript += "	if (w.focus) w.focus();";
			previewScript += "	return false;";
			previewScript += "}";

			// Registered under one type and key, so several instances on a page share a single
			// function.
			Page.ClientScript.RegisterClientScriptBlock(typeof(AssetFileUpload),
				"AssetFileUploadPreview",
				previewScript,
				true);
		}

		protected TextBox SelectedText = null;
		protected HiddenField SelectedFile = null;
		protected FileUpload FileUploader = null;
		
		/// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			HtmlGenericControl ctrlDIVMain = new HtmlGenericControl("DIV");
			// The client scripts find the parts by ClientID plus a child suffix, e.g. fid +
			// "_value". The child IDs below must keep those names.
			ctrlDIVMain.Attributes.Add("id", ClientID);
			Controls.Add(ctrlDIVMain);
			
			// Build controls for Selection section
			HtmlGenericControl ctrlDIVSelect = new HtmlGenericControl("DIV");
			ctrlDIVSelect.ID = "select";
			ctrlDIVMain.Controls.Add(ctrlDIVSelect);
			
			HtmlTable ctrlTblSelect = new HtmlTable();
			ctrlTblSelect.CellSpacing = 0;
			ctrlTblSelect.CellPadding = 2;
			ctrlTblSelect.Border = 0;
			ctrlDIVSelect.Controls.Add(ctrlTblSelect);
			
			HtmlTableRow ctrlRowSelect = new HtmlTableRow();
			ctrlTblSelect.Controls.Add(ctrlRowSelect);
			
			HtmlTableCell ctrlCellTextbox = new HtmlTableCell();
			ctrlRowSelect.Controls.Add(ctrlCellTextbox);
			
			SelectedText = new TextBox();
			SelectedText.ID = "text";
			SelectedText.CssClass = "AFU_Textbox";
			SelectedText.Text = Filename;
			// Not editable by hand. Disabled inputs are not posted, so the chosen file travels in
			// the hidden "value" field instead.
			SelectedText.Enabled = false;
			// Uses the control's own Width when set, otherwise 150px.
			if (Width != Unit.Empty)
				SelectedText.Width = Width;
			else 
				SelectedText.Width = new Unit("150px");
			ctrlCellTextbox.Controls.Add(SelectedText);
			
			if (CanSelect) 
			{
				HtmlTableCell ctrlCellSelect = new HtmlTableCell();
				ctrlRowSelect.Controls.Add(ctrlCellSelect);
				
				ImageButton ctrlBtnSelect = new ImageButton();
				ctrlBtnSelect.ImageUrl = ClientHelper.GetFluxClientFile("AssetFileUpload/img/select.gif");
				ctrlBtnSelect.OnClientClick = string.Format("return AFU_Select('{0}', '{1}');",
					ClientID, Page.ResolveUrl("~/"));
				ctrlCellSelect.Controls.Add(ctrlBtnSelect);
			}
			
			if (CanClear) {
				HtmlTableCell ctrlCellClear = new HtmlTableCell();
				ctrlRowSelect.Controls.Add(ctrlCellClear);
				
				ImageButton ctrlBtnClear = new ImageButton();
				ctrlBtnClear.ImageUrl = ClientHelper.GetFluxClientFile("AssetFileUpload/img/remove.gif");
				ctrlBtnClear.OnClientClick = string.Format("return AFU_Clear('{0}');",
					ClientID);
				ctrlCellClear.Controls.Add(ctrlBtnClear);
			}
			
			if (CanPreview) {
				HtmlTableCell ctrlCellPreview = new HtmlTableCell();
				ctrlRowSelect.Controls.Add(ctrlCellPreview);
				
				ImageButton ctrlBtnPreview = new ImageButton();
				ctrlBtnPreview.ImageUrl = ClientHelper.GetFluxClientFile("AssetFileUpload/img/preview.gif");
				ctrlBtnPreview.OnClientClick = string.Format("return AFU_Preview('{0}');",
					ClientID);
				ctrlCellPreview.Controls.Add(ctrlBtnPreview);
			}			
			
			if (CanUpload) {
				HtmlTableCell ctrlCellUploadSel = new HtmlTableCell();
				ctrlRowSelect.Controls.Add(ctrlCellUploadSel);
				
				ImageButton ctrlBtnUploadSel = new ImageButton();
				ctrlBtnUploadSel.ImageUrl = ClientHelper.GetFluxClientFile("AssetFileUpload/img/mupload.gif");
				ctrlBtnUploadSel.OnClientClick = string.Format("return AFU_UploadMode('{0}');",
					ClientID);
				ctrlCellUploadSel.Controls.Add(ctrlBtnUploadSel);
			}
			
			// Build controls for Upload section
			if (CanUpload) 
			{
				HtmlGenericControl ctrlDIVUpload = new HtmlGenericControl("DIV");
				ctrlDIVUpload.ID = "upload";
				// Starts hidden. The client scripts switch between the select and upload sections.
				ctrlDIVUpload.Style.Add("display", "none");
				ctrlDIVMain.Controls.Add(ctrlDIVUpload);
				
				HtmlTable ctrlTblUpload = new HtmlTable();
				ctrlTblUpload.CellSpacing = 0;
				ctrlTblUpload.CellPadding = 2;
				ctrlTblUpload.Border = 0;
				ctrlDIVUpload.Controls.Add(ctrlTblUpload);
				
				HtmlTableRow ctrlRowUpload = new HtmlTableRow();
				ctrlTblUpload.Controls.Add(ctrlRowUpload);
				
				HtmlTableCell ctrlCellFileUploader = new HtmlTableCell();
				ctrlRowUpload.Controls.Add(ctrlCellFileUploader);
				
				FileUploader = new FileUpload();
				FileUploader.ID = "fileupload";
				FileUploader.CssClass = "AFU_Textbox";
				ctrlCellFileUploader.Controls.Add(FileUploader);
				
				HtmlTableCell ctrlCellSelectModeSel = new HtmlTableCell();
				ctrlRowUpload.Controls.Add(ctrlCellSelectModeSel);
				
				ImageButton ctrlButtonSelModeSel = new ImageButton();
				ctrlButtonSelModeSel.ImageUrl = ClientHelper.GetFluxClientFile("AssetFileUpload/img/mselect.gif");
				ctrlButtonSelModeSel.OnClientClick = string.Format("return AFU_SelectMode('{0}');",
					ClientID);
				ctrlCellSelectModeSel.Controls.Add(ctrlButtonSelModeSel);
			}
			
			// hidden value for current selected file
			SelectedFile = new HiddenField();
			// Posted back under UniqueID + "$value", which is the key LoadPostData reads.
			SelectedFile.ID = "value";
			SelectedFile.Value = Filename;
			ctrlDIVMain.Controls.Add(SelectedFile);
			
			// hidden value for current browse location
			HiddenField ctrlHidCL = new HiddenField();
			ctrlHidCL.ID = "selectlocation";
			ctrlHidCL.Value = SelectLocation;
			ctrlDIVMain.Controls.Add(ctrlHidCL);
			
			// hidden value for the current mode
			HiddenField ctrlHidCM = new HiddenField();
			ctrlHidCM.ID = "currentmode";
			// Always rendered as "select". Upload mode is only set on the client and read back in
			// LoadPostData.
			ctrlHidCM.Value = "select";
			ctrlDIVMain.Controls.Add(ctrlHidCM);
		}

		/// <summary>
		/// Always returns false, so RaisePostDataChangedEvent is never triggered. Changes are
		/// applied straight to Filename here.
		/// </summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection) {
			// Get filename
			string filename = postCollection[this.UniqueID + "$value"];
			// Assigned only on change, since the setter also rewrites the child controls.
			if (Filename != filename)
				Filename = filename;

			// Process file upload
			HttpPostedFile ufile = this.Context.Request.Files[this.UniqueID + "$fileupload"];
			if ((ufile != null) && (ufile.ContentLength > 0)) 
			{
				string currentMode = postCollection[this.UniqueID + "$currentmode"];
				// A file is taken only when the client was in upload mode. A file posted while in
				// select mode is ignored.
				if (currentMode == "upload") 
				{

					// Reset so the next render shows the select section with the new file.
					HiddenField hidMode = (HiddenField) FindControl("currentmode");
					if (hidMode != null) 
						hidMode.Value = "select";
					
					// A refused extension returns "", which clears the selection.
					Filename = DoUpload(ufile);
				}
			}

			return false;
		}

		public void RaisePostDataChangedEvent() {
		}
		
		/// <summary>
		/// Files the web server runs as code (pages, handlers, services, configuration): not stored in the assets
		/// </summary>
		private static readonly string[] ServerCodeExtensions = { ".aspx", ".ascx", ".asmx", ".ashx", ".asax", ".axd", ".master", ".config", ".svc", ".rem", ".soap" };

		protected string DoUpload(HttpPostedFile ufile) 
		{
			PathCheckService pcs = new PathCheckService();
			pcs.PathExists( UploadLocation, true);
			
			// GetFileName drops any client-side folder part of the posted name.
			string theFileName 		= Path.GetFileName(ufile.FileName);
			// Lower-cased before lookup, so "Page.ASPX" is refused too. Only the last extension is
			// checked.
			if (Array.IndexOf(ServerCodeExtensions, Path.GetExtension(theFileName).ToLowerInvariant()) >= 0)
				return "";
			string currentLocation	= UploadLocation;
			if (currentLocation.EndsWith("/") == false) 
				currentLocation += "/";
			
			string resultantPath = currentLocation + theFileName;
			string destinationFile = Page.Server.MapPath(resultantPath);
			
			if (File.Exists(destinationFile)) 
			{
				if (OverwriteFiles) 
				{
					ufile.SaveAs(destinationFile);
					return resultantPath;
				}
				
				// Generate new filename
				string fileName		= Path.GetFileNameWithoutExtension(ufile.FileName);
				string ext			= Path.GetExtension(ufile.FileName);
				
				for (int suffix = 1; true; suffix ++) 
				{
					resultantPath		= string.Format("{0}{1}({2}){3}", currentLocation, fileName, suffix, ext);
					destinationFile		= Page.Server.MapPath(resultantPath);
					if (File.Exists(destinationFile) == false)
						break;
				}
				// The unique-name path is used only when overwriting is off.
				ufile.SaveAs(destinationFile);
				return resultantPath;
			}
			
			ufile.SaveAs(destinationFile);
			return resultantPath;
		}
	}
}
