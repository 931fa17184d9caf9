using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using Selsania.Flux.Core.Services.FluxClient;
using Selsania.Flux.Core.Systems.CMS;

namespace Selsania.Flux.Core.UI.Controls
{
    //Usful to attach the validation
    [ValidationProperty("NodeID")]
    public class ContentLink : UI.Controls.Base.BaseControl, INamingContainer, IPostBackDataHandler
    {
        /// <summary>
        /// Can the user clear the selection and select nothing instead?
        /// </summary>
        public bool CanClear
        {
            get
            {
                // When ViewState holds no value, clearing is allowed.
                object o = ViewState["CanClear"];
                if (o == null)
                    return true;
                return (bool)o;
            }
            set
            {
                ViewState["CanClear"] = value;
            }
        }

        /// <summary>
        /// The selected NodeID (and perform the lookup so the textbox and hidden fields update)
        /// </summary>
        public int NodeID
        {
            get
            {
                object o = ViewState["NodeID"];
                // -1 means nothing is selected, and it is also the default before any value is
                // set.
                if (o == null) return -1;
                return (int)o;
            }
            set
            {
                ViewState["NodeID"] = value;
                // The child controls exist only after CreateChildControls. Before that, only
                // ViewState changes, and the display is built from it later.
                if (SelectedText != null ||
                    SelectedID != null) {
                    if (value == -1)
                    {
                        if (SelectedText != null) SelectedText.Text = "Nothing Selected";
                        if (SelectedID != null) SelectedID.Value = "-1";
                    }
                    else
                    {
                        ContentManager conmgr = new ContentManager();
                        // An ID that finds no content resets the value to -1 through this setter,
                        // which shows "Nothing Selected". The -1 branch does no lookup, so the
                        // recursion stops there.
                        ContentObject conobj = conmgr.AdxGetByID(value);
                        if (conobj == null)
                        {
                            NodeID = -1;
                        }
                        else
                        {
                            if (SelectedText != null) SelectedText.Text = conobj.NodeTitle;
                            if (SelectedID != null) SelectedID.Value = conobj.PK_ID.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Render the sub-controls
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            //Render the sub controls to the browser
            foreach (Control c in Controls)
                c.RenderControl(writer);
        }

        /// <summary>
        /// Prepare the resource and require postbacks
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // RegisterRequiresPostBack makes LoadPostData run on every postback. This is needed
            // because the posted value sits under the hidden child's name, not this control's.
            base.OnPreRender(e);

            //Require postbacks
            this.Page.RegisterRequiresPostBack(this);

            //Load client components
            LoadClientScript("ContentLink/cl.js", "Selsania.Flux.Core.UI.Controls.ContentLinkJS");
            LoadClientStyleSheet("ContentLink/cl.css", "Selsania.Flux.Core.UI.Controls.ContentLinkCSS");
        }

        //Child controls
        protected TextBox SelectedText = null;
        protected HiddenField SelectedID = null;

        /// <summary>
        /// Create sub-controls
        /// </summary>
        protected override void CreateChildControls()
        {
            string displaytext = "";

            // This lookup runs before SelectedText and SelectedID exist, so setting NodeID to -1
            // here only updates ViewState.
            ContentManager conmgr = new ContentManager(true);
            ContentObject conobj = conmgr.AdxGetByID(this.NodeID);
            if (conobj == null)
            {
                this.NodeID = -1;
                displaytext = "Nothing Selected";
            }
            else
            {
                displaytext = conobj.NodeTitle;
            }

            //Build master container, make sure it has our client ID
            HtmlGenericControl container = new HtmlGenericControl("DIV");
            // The container gets this control's ClientID, and the same ID is passed to CL_Select
            // and CL_Clear.
            container.Attributes.Add("id", this.ClientID);
            this.Controls.Add(container);

            //Build master table
            HtmlTable tab = new HtmlTable();
            tab.CellSpacing = 0;
            tab.CellPadding = 2;
            tab.Border = 0;
            container.Controls.Add(tab);

            //First row
            HtmlTableRow r1 = new HtmlTableRow();
            tab.Controls.Add(r1);

            //Text box
            HtmlTableCell r1c1 = new HtmlTableCell();
            r1.Controls.Add(r1c1);
            SelectedText = new TextBox();
            SelectedText.ID = "text";
            SelectedText.CssClass = "CL_Textbox";
            SelectedText.Text = displaytext;
            // Disabled inputs are not posted by browsers, so the selection travels back only
            // through the hidden field.
            SelectedText.Enabled = false;
            // With no Width set, the text box defaults to 150 pixels.
            if (Width != Unit.Empty) SelectedText.Width = Width;
            else SelectedText.Width = new Unit(150, UnitType.Pixel);
            r1c1.Controls.Add(SelectedText);

            //Select
            HtmlTableCell r1c2 = new HtmlTableCell();
            r1.Controls.Add(r1c2);
            ImageButton r1c2button = new ImageButton();
            r1c2button.ImageUrl = ClientHelper.GetFluxClientFile(@"ContentLink/img/select.gif");
            // The application root from ResolveUrl("~/") is passed to the client-side select call.
            r1c2button.OnClientClick = string.Format("return CL_Select('{0}', '{1}');", this.ClientID, this.Page.ResolveUrl("~/"));
            r1c2.Controls.Add(r1c2button);

            //Clear button if enabled
            if (CanClear)
            {
                HtmlTableCell r1c3 = new HtmlTableCell();
                r1.Controls.Add(r1c3);
                ImageButton r1c3button = new ImageButton();
                r1c3button.ImageUrl = ClientHelper.GetFluxClientFile(@"ContentLink/img/remove.gif");
                r1c3button.OnClientClick = string.Format("return CL_Clear('{0}');", this.ClientID);
                r1c3.Controls.Add(r1c3button);
            }

            //Hidden ID
            SelectedID = new HiddenField();
            // The child ID "value" produces the posted key UniqueID + "$value" that LoadPostData
            // reads. Renaming one means renaming the other.
            SelectedID.ID = "value";
            SelectedID.Value = this.NodeID.ToString();
            container.Controls.Add(SelectedID);
        }

        /// <summary>
        /// Load the post back value
        /// </summary>
        /// <param name="postDataKey"></param>
        /// <param name="postCollection"></param>
        /// <returns></returns>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string value = postCollection[this.UniqueID + "$value"];
            int intval = -1;

            // A missing or non-numeric posted value (int.Parse throws on null too) becomes -1,
            // which clears the selection.
            try { intval = int.Parse(value); }
            catch { intval = -1; }

            // Assigning only on change avoids a repeat content lookup in the setter.
            if (this.NodeID != intval) this.NodeID = intval;

            //We don't wish to mark the page on change
            return false;
        }
        
        /// <summary>
        /// If there is a change event, present it
        /// </summary>
        public void RaisePostDataChangedEvent()
        {
            //Nothing to do here
        }
    }
}
