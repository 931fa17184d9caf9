/*
 * Pager control that drives a DataGrid found elsewhere on the page by the ID held in LinkGrid.
 * DataBind counts the rows of DataSource, gets the page figures from GridPagingController and
 * fills the labels and buttons. It then saves those figures to ViewState, sets the grid's page
 * size and index, and binds the grid. On postback, the navigation handlers load the saved figures
 * back, change StartRow or RowsPerPage and raise OnRepage. No handler rebinds, so the new page
 * appears only after DataBind runs again.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.UI.Controls.Helpers;
using Selsania.Flux.Core.Services.FluxClient;

namespace Selsania.Flux.Core.UI.Controls
{


    public class DataPager : Base.BaseControl, INamingContainer
    {

        #region Delegates And Events


        /// <summary>
        /// Raised after a navigation button changes StartRow or RowsPerPage. It carries no
        /// arguments, so handlers read the new values from the pager.
        /// </summary>
        public delegate void PagerRepage();
        public event PagerRepage OnRepage;

        /// <summary>
        /// Raised with the new page size when the rows-per-page box is applied, before OnRepage.
        /// </summary>
        public delegate void RPPChanged(int NewRPP);
        public event RPPChanged OnRPPChanged;

        #endregion


        #region Data Members
        // Pager controls

        protected Label _txtPageNo;
        /// <summary>
        /// Like _txtPageNo, these fields stay null until CreateChildControls runs, which DataBind
        /// forces through EnsureChildControls.
        /// </summary>
        protected Label _txtTotalPages;
        protected TextBox _edJumpPage;
        protected LinkButton _btnJumpPage;
        protected Label _txtRecordStart;
        protected Label _txtRecordEnd;
        protected Label _txtTotalRecords;
        protected TextBox _edRPP;
        protected LinkButton _btnSetRPP;
        protected LinkButton _btnPrev;
        protected LinkButton _btnNext;

        #endregion


        #region Properties


        /// <summary>
        /// 1-based index of the first record on the current page. The getter looks first in
        /// ViewState, then for a StartRow value in the request, and otherwise returns 1.
        /// </summary>
        public int StartRow
        {
            // this returns the start row for the current page.
            get
            {



                object o = ViewState["IStartRow"];
                string rq;

                if (o != null) return (int)o;

                // Page.Request searches the query string, form, cookies and server variables, so a
                // link such as ?StartRow=21 opens on that row the first time.
                rq = Page.Request["StartRow"];
                if (rq == null || rq == "") return 1;

                int rqn = 1;

                try
                {

                    rqn = Convert.ToInt32(rq);
                }
                catch
                {
                    // A value that Convert.ToInt32 rejects falls back to 1 without being stored,
                    // so the request is parsed again on the next read.
                    return 1;
                }


                // A parsed value is copied into ViewState so postbacks keep it once the request no
                // longer carries it. It is not range-checked: 0 or a negative number is stored as
                // given.
                StartRow = rqn;
                return rqn;

            }

            // this sets the start row for the current page.
            set
            {

                ViewState["IStartRow"] = value;

            }
        }


        /// <summary>
        /// Page size, 10 until set. The setter does no checking; only the rows-per-page handler
        /// rejects numbers below 1.
        /// </summary>
        public int RowsPerPage
        {
            get
            {

                object o = ViewState["rowsperpage"];
                if (o == null) return 10;
                return (int)o;

            }

            set
            {

                ViewState["rowsperpage"] = value;

            }
        }



        /// <summary>
        /// ID of the DataGrid this pager drives; DataBind looks for it anywhere in the page's
        /// control tree.
        /// </summary>
        public string LinkGrid
        {

            get
            {

                string s = (string)ViewState["LinkGrid"];
                return s == null ? string.Empty : s;

            }

            set
            {

                ViewState["LinkGrid"] = value;

            }

        }

        /// <summary>
        /// Held in a plain field rather than ViewState, so on a postback it is null until assigned
        /// again.
        /// </summary>
        private object dataSource = null;

        public object DataSource
        {

            get { return dataSource; }
            set { dataSource = value; }

        }


        #endregion




        #region Match And Fill



        /// <summary>
        /// This method looks in the collection of controls on the page and returns
        /// the one with the ID that matches the requested one.
        /// </summary>
        /// <param name="SearchTree"></param>
        /// <param name="ControlID"></param>
        /// <returns></returns>
        Control WalkPageTree(ControlCollection SearchTree, string ControlID)
        {

            // Depth-first search: each control is checked before its children, and the first match
            // in tree order wins. Two controls with the same ID in different naming containers
            // therefore resolve to the earlier one; null is returned when nothing matches.
            foreach (Control c in SearchTree)
            {

                if (c.ID == ControlID)
                    return c;

                Control r = WalkPageTree(c.Controls, ControlID);
                if (r != null) return r;

            }

            return null;

        }



        #endregion


        #region Data Binding

        /// <summary>
        /// Gives an IList view of DataSource only for counting rows. A plain IList is used
        /// directly, and an IListSource only when it exposes a single list. Anything else, such as
        /// a bare IEnumerable or a DataSet, yields null, so the pager hides itself.
        /// </summary>
        IList GetDataSource()
        {

            if (dataSource == null) return null;

            IList c = dataSource as IList;
            if (c != null) return c;


            System.ComponentModel.IListSource s = dataSource as System.ComponentModel.IListSource;
            if (s != null)
            {

                System.Collections.IList list = s.GetList();

                // When ContainsListCollection is true, GetList returns a list of lists, whose
                // count would be the number of tables rather than rows.
                if (!s.ContainsListCollection)

                    return list;

            }

            return null;

        }


        /// <summary>
        /// Loads all the information into the pagerforn the viewstate.
        /// </summary>
        public override void DataBind()
        {

            Control GridTarget = WalkPageTree(this.Page.Controls, LinkGrid);
            DataGrid DG;
            IList data;
            GridPagingController gpc = null;

            // Without a matching DataGrid the method returns before binding anything, leaving the
            // pager's visibility and labels untouched.
            if (GridTarget == null) return;
            if (!(GridTarget is DataGrid)) return;
            DG = (DataGrid)GridTarget;
            data = GetDataSource();

            if (data != null && data.Count > 0)
            {

                gpc = GridPagingController.GetPagingController(StartRow, RowsPerPage, data.Count);

                Visible = true;


                // Child controls are built lazily; this call makes sure the button and label
                // fields exist before they are written.
                EnsureChildControls();


                // do buttons
                if (gpc.HasNextButton)
                    _btnNext.Enabled = true;
                else
                    _btnNext.Enabled = false;


                if (gpc.HasPrevButton)
                    _btnPrev.Enabled = true;
                else
                    _btnPrev.Enabled = false;



                // do pager text
                _txtPageNo.Text = "" + gpc.CurrentPage;
                _txtTotalPages.Text = "" + gpc.TotalPages;
                _txtRecordStart.Text = "" + gpc.StartRow;
                _txtRecordEnd.Text = "" + gpc.LastRow;
                _txtTotalRecords.Text = "" + gpc.TotalRecords;

                // The postback handlers rebuild a GridPagingController from these saved values, so
                // navigation depends on a DataBind having run on an earlier request.
                gpc.SaveToViewstate(ViewState);

                DG.PageSize = gpc.RowsPerPage;
                // DataGrid page indexes are 0-based while CurrentPage is 1-based, so page 3
                // becomes index 2.
                DG.CurrentPageIndex = (gpc.CurrentPage - 1);
            }
            else
            {

                // With no rows or an unusable source the pager hides, but the grid is still bound
                // below.
                Visible = false;

            }

            // The grid receives the original DataSource, not the IList from GetDataSource, so an
            // IListSource binds in its own way.
            DG.DataSource = DataSource;
            DG.DataBind();

        }


        #endregion


        #region Child Control Management



        protected override void CreateChildControls()
        {

            // Clearing first keeps a second call from adding duplicate children.
            Controls.Clear();

            _txtPageNo = new Label();
            // Fixed IDs, made unique by INamingContainer, let ASP.NET route each button's postback
            // to the click handler wired below.
            _txtPageNo.ID = "txtPageNo";

            _txtTotalPages = new Label();
            _txtTotalPages.ID = "txtTotalPages";

            _edJumpPage = new TextBox();
            _edJumpPage.ID = "edJumpPage";
            _edJumpPage.Width = 30;
            _edJumpPage.Style.Add("Width", "30px");
            _edJumpPage.Font.Size = 8;

            _btnJumpPage = new LinkButton();
            _btnJumpPage.ID = "btnJumpPage";
            _btnJumpPage.Click += new EventHandler(_btnJumpPage_Click);
            _btnJumpPage.Text = "Go";

            _txtRecordStart = new Label();
            _txtRecordStart.ID = "txtRecordStart";

            _txtRecordEnd = new Label();
            _txtRecordEnd.ID = "txtRecordEnd";

            _txtTotalRecords = new Label();
            _txtTotalRecords.ID = "txtTotalRecords";

            _edRPP = new TextBox();
            _edRPP.ID = "edRPP";
            _edRPP.Width = 30;
            _edRPP.Style.Add("Width", "30px");
            _edRPP.Font.Size = 8;

            _btnSetRPP = new LinkButton();
            _btnSetRPP.ID = "btnSetRPP";
            _btnSetRPP.Click += new EventHandler(_btnSetRPP_Click);
            _btnSetRPP.Text = "Go";

            _btnPrev = new LinkButton();
            _btnPrev.ID = "btnPrev";
            _btnPrev.Click += new EventHandler(_btnPrev_Click);
            _btnPrev.Text = "<< Previous Page";

            _btnNext = new LinkButton();
            _btnNext.ID = "btnNext";
            _btnNext.Click += new EventHandler(_btnNext_Click);
            _btnNext.Text = "Next Page >>";

            Controls.Add(_txtPageNo);
            Controls.Add(_txtTotalPages);
            Controls.Add(_edJumpPage);
            Controls.Add(_btnJumpPage);
            Controls.Add(_txtRecordStart);
            Controls.Add(_txtRecordEnd);
            Controls.Add(_txtTotalRecords);
            Controls.Add(_edRPP);
            Controls.Add(_btnSetRPP);
            Controls.Add(_btnPrev);
            Controls.Add(_btnNext);


        }


        #endregion



        #region Rendering



        /// <summary>
        /// Writes the pager as a fixed table of labels, input boxes and links, in place of
        /// WebControl's default outer tag. When DataBind has set Visible to false this method does
        /// not run.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {

            
            output.Write("<div class='datapager'>");


          
            output.Write("<table cellspacing=0 cellpadding=5 border=0>");
            
                output.Write("<tr><td>Page:</td><td><b>");
                _txtPageNo.RenderControl(output);
                output.Write("</b> of <b>");
                _txtTotalPages.RenderControl(output);
                output.Write("</b></td><td>Jump to Page:</td><td>");
                _edJumpPage.RenderControl(output);
                _btnJumpPage.RenderControl(output);
                output.Write("</td></tr><tr><td>Records:</td><td><b>");
                _txtRecordStart.RenderControl(output);
                output.Write("</b> to <b>");
                _txtRecordEnd.RenderControl(output);
                output.Write("</b> of <b>");
                _txtTotalRecords.RenderControl(output);
                output.Write("</b></td><td>Rows per Page:</td><td>");
                _edRPP.RenderControl(output);
                _btnSetRPP.RenderControl(output);
                output.Write("</td></tr><tr><td colspan=2>");
                _btnPrev.RenderControl(output);
                output.Write("</td><td colspan=2 align=right>");
                _btnNext.RenderControl(output);
                output.Write("</td></tr></table>");




            output.Write("</div>");
        
        
            


        }




        #endregion

        #region Navigation Routines



        private void _btnJumpPage_Click(object sender, EventArgs e)
        {

            GridPagingController gpc = new GridPagingController();
            // TotalPages and RowsPerPage come from the figures saved by the last DataBind.
            gpc.LoadFromViewstate(ViewState);


            try
            {

                int TargetPage = Convert.ToInt32(_edJumpPage.Text); ;

                // The box is cleared once the number parses, whether or not it is in range.
                _edJumpPage.Text = "";

                // ensure we dont try to set a page number
                // greater than the actual amount we have.
                if (TargetPage < 1) return;
                // An out-of-range page returns without changing StartRow and without raising
                // OnRepage.
                if (TargetPage > gpc.TotalPages) return;

                // For example, page 3 with 10 rows per page gives (3 - 1) * 10 + 1 = 21.
                StartRow = ((TargetPage - 1) * gpc.RowsPerPage) + 1;

            }
            catch
            {

                // Text that Convert.ToInt32 cannot parse, including an empty box, shows ERR and
                // raises no event.
                _edJumpPage.Text = "ERR";
                return;

            }

            // outside the try: a subscriber's error is not bad input
            if (OnRepage != null)
                    OnRepage();

        }



        /// <summary>
        /// Applies a new page size from the box. StartRow is left as it is, so the next DataBind
        /// pages from the same first row.
        /// </summary>
        private void _btnSetRPP_Click(object sender, EventArgs e)
        {

            GridPagingController gpc = new GridPagingController();
            gpc.LoadFromViewstate(ViewState);

            try
            {

                int newRowsPerPage = Convert.ToInt32(_edRPP.Text);
                // Values below 1 are thrown into the same catch as unparsable text, so 0 or -5
                // also show ERR.
                if (newRowsPerPage < 1) throw new Exception("Invalid");

                _edRPP.Text = "";


                RowsPerPage = newRowsPerPage;

            }
            catch
            {

                _edRPP.Text = "ERR";
                return;

            }

            // outside the try: a subscriber's error is not bad input
            if (OnRPPChanged != null)
                OnRPPChanged(RowsPerPage);

            // OnRPPChanged fires first with the stored size and OnRepage follows, so a subscriber
            // to both sees the new size before the repage.
            if (OnRepage != null)
                OnRepage();

        }


        private void _btnPrev_Click(object sender, EventArgs e)
        {

            GridPagingController gpc = new GridPagingController();
            gpc.LoadFromViewstate(ViewState);

            // PrevPageRowStart comes from the figures saved at the last DataBind, which disabled
            // this button when no previous page existed.
            StartRow = gpc.PrevPageRowStart;

            if (OnRepage != null)
                OnRepage();

        }


        private void _btnNext_Click(object sender, EventArgs e)
        {

            GridPagingController gpc = new GridPagingController();
            gpc.LoadFromViewstate(ViewState);

            // NextPageRowStart likewise comes from the saved figures, and DataBind disabled this
            // button when no next page existed.
            StartRow = gpc.NextPageRowStart;

            if (OnRepage != null)
                OnRepage();

        }





        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The stylesheet is registered at init, before DataBind decides visibility, so it is
            // emitted even when the pager ends up hidden.
            LoadClientStyleSheet("DataPager/DataPager.css", "Selsania.Flux.Core.UI.Controls.DataPager");

        }

    }
}
