/*
 * Builds a collapsible "Publishing Properties" panel for editing a content node's embargo: an
 * optional publish-start date, an optional expiry date, what happens on expiry, and which node to
 * move the content under. CreateChildControls lays out a four-row table. The date cells, the
 * action row and the move-target row start hidden, and the checkbox and dropdown handlers show or
 * hide them and switch the matching validators on or off. Every property calls EnsureChildControls
 * before touching a child, and the setters re-run the handlers by hand so the layout follows
 * values set from code. QuickLoad fills the controls from a ContentObject and QuickSave copies
 * them back.
 */
using System;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Services.FluxClient;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// Embargo Section
    /// State-less control for embargo (Publish From - Publish To) management for any one managing CMS nodes.
    /// It will collect Publishing properties on the site.
    /// </summary>
    public class EmbargoSection : Base.BaseControl, System.Web.UI.INamingContainer
    {
        /// <summary>
        /// These child controls are only assigned in CreateChildControls and stay null until then,
        /// which is why every property accessor calls EnsureChildControls first.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox _hasstart;
        protected System.Web.UI.WebControls.CheckBox _hasexpiry;
        protected System.Web.UI.WebControls.DropDownList _expiryAction;
        protected DateInput _publishFrom;
        protected DateInputValidator _publishFromValidator;
        protected DateInput _publishUntil;
        protected DateInputValidator _publishUntilValidator;
        protected ContentLink _expiryMoveLink;
        protected ContentLinkValidator _expiryMoveLinkValidator;

        /// <summary>
        /// Collect when (or not) to embargo the content from publishing
        /// </summary>
        public bool HasEmbargoStart
        {
            get
            {
                EnsureChildControls();
                return _hasstart.Checked;
            }
            set
            {
                EnsureChildControls();
                _hasstart.Checked = value;
                // Setting Checked from code does not raise CheckedChanged, so the handler is
                // called directly. It swaps the blank cell for the date input and switches the
                // start validator to match.
                _hasstart_CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Collect date/time from when to publish content (if HasEmbargoStart = true)
        /// </summary>
        public DateTime PublishStartDT
        {
            get
            {
                EnsureChildControls();
                return _publishFrom.DateTimeValue;
            }
            set
            {
                EnsureChildControls();
                // Written as text with a two-digit day, the month abbreviation of the current
                // culture, a four-digit year and 24-hour hours:minutes; seconds and smaller parts
                // are not written.
                _publishFrom.Text = value.ToString("dd MMM yyyy HH:mm");
            }
        }

        /// <summary>
        /// Collect when (or not) to expire the content
        /// </summary>
        public bool HasEmbargoEnd
        {
            get
            {
                EnsureChildControls();
                return _hasexpiry.Checked;
            }
            set
            {
                EnsureChildControls();
                _hasexpiry.Checked = value;
                // Besides the date cells, this also shows or hides the action row and the
                // move-target row, so it has to run before ExpiryAction is set (see QuickLoad).
                _hasexpiry_CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Collect the date to publish until (or not) if HasEmbargoEnd = true
        /// </summary>
        public DateTime PublishUntilDT
        {
            get
            {
                EnsureChildControls();
                return _publishUntil.DateTimeValue;
            }
            set
            {
                EnsureChildControls();
                _publishUntil.Text = value.ToString("dd MMM yyyy HH:mm");
            }
        }

        /// <summary>
        /// Collect what to do with the content when expired (or not)
        /// </summary>
        public ContentExpiryMode ExpiryAction
        {
            get
            {
                EnsureChildControls();
                // Reports NOTHING whenever the expiry box is unchecked, whatever the dropdown
                // shows.
                return GetSelectedExpiry();
            }
            set
            {
                EnsureChildControls();
                // The enum's integer value is matched against the item values "-1", "0" and "1". A
                // value with no matching item makes the assignment throw, and the catch drops it,
                // leaving the previous selection in place and skipping the handler.
                try { _expiryAction.SelectedValue = ((int)value).ToString(); _expiryAction_SelectedIndexChanged(this, EventArgs.Empty); }
                catch { }
            }
        }

        /// <summary>
        /// Collect the node to move the content to on epiry (if ExpiryAction = ContentExpiryMode.MOVETONODE)
        /// </summary>
        public int ExpiryActionDataID
        {
            get
            {
                EnsureChildControls();
                // ContentLink reports -1 when no node has been stored.
                return _expiryMoveLink.NodeID;
            }
            set
            {
                EnsureChildControls();
                // Whether the link looks the node up now or later, when it builds its own
                // children, an ID with no matching content ends up as -1.
                _expiryMoveLink.NodeID = value;
            }
        }
        
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The nesting is CollapseSection, then ShadePadBox, then the table. The IDs given to
            // rows and cells here are the ones the handlers pass to FindControl, so renaming one
            // silently stops the visibility toggles.
            CollapseSection cs = new CollapseSection();
            cs.ID = "SECTION";
            cs.Title = "Publishing Properties";
            this.Controls.Add(cs);

            ShadePadBox ss = new ShadePadBox();
            ss.ID = "SHADE";
            cs.Controls.Add(ss);

            Table tab = new Table();
            tab.ID = "TABLE";
            tab.CellPadding = 3;
            tab.CellSpacing = 0;
            tab.BorderWidth = new Unit(0, UnitType.Pixel);
            ss.Controls.Add(tab);

            //Has Start

            TableRow tr1 = new TableRow();
            tr1.ID = "ROW1";
            tab.Controls.Add(tr1);

            TableCell tr1c1 = new TableCell();
            tr1c1.ID = "R1C1";
            tr1c1.Wrap = false;
            tr1c1.Text = "Has a publish start date:";
            tr1.Controls.Add(tr1c1);

            TableCell tr1c2 = new TableCell();
            tr1c2.ID = "R1C2";
            tr1.Controls.Add(tr1c2);
            _hasstart = new CheckBox();
            _hasstart.ID = "HASSTART";
            // AutoPostBack makes each click post back, so CheckedChanged can run on the server and
            // swap the start cells.
            _hasstart.AutoPostBack = true;
            _hasstart.CheckedChanged += new EventHandler(_hasstart_CheckedChanged);
            tr1c2.Controls.Add(_hasstart);

            TableCell tr1c3a = new TableCell();
            tr1c3a.ID = "R1C3A";
            // R1C3A is a blank filler shown while there is no start date. R1C3B, which holds the
            // date input, starts hidden, and _hasstart_CheckedChanged swaps the two.
            tr1c3a.Visible = true;
            tr1c3a.Text = "&nbsp;";
            tr1.Controls.Add(tr1c3a);

            TableCell tr1c3b = new TableCell();
            tr1c3b.ID = "R1C3B";
            tr1c3b.Visible = false;
            tr1.Controls.Add(tr1c3b);
            _publishFrom = new DateInput();
            _publishFrom.ID = "PUBLISHFROM";
            _publishFrom.Type = DateInputType.WITHTIME;
            tr1c3b.Controls.Add(_publishFrom);
            _publishFromValidator = new DateInputValidator();
            _publishFromValidator.ID = "PUBLISHFROMVALIDATOR";
            // ControlToValidate names the sibling by ID, so it must stay equal to the DateInput's
            // ID. The validator starts disabled and is enabled only while the start box is
            // checked. Display None keeps its message out of the cell.
            _publishFromValidator.ControlToValidate = "PUBLISHFROM";
            _publishFromValidator.Enabled = false;
            _publishFromValidator.Display = ValidatorDisplay.None;
            _publishFromValidator.ErrorMessage = "If using a publish from date, you must specify the date to publish from";
            tr1c3b.Controls.Add(_publishFromValidator);

            

            //Has Expiry

            TableRow tr2 = new TableRow();
            tr2.ID = "ROW2";
            tab.Controls.Add(tr2);

            TableCell tr2c1 = new TableCell();
            tr2c1.ID = "R2C1";
            tr2c1.Wrap = false;
            tr2c1.Text = "Expire Content:";
            tr2.Controls.Add(tr2c1);

            TableCell tr2c2 = new TableCell();
            tr2c2.ID = "R2C2";
            tr2.Controls.Add(tr2c2);
            _hasexpiry = new CheckBox();
            _hasexpiry.ID = "HASEXPIRY";
            _hasexpiry.AutoPostBack = true;
            _hasexpiry.CheckedChanged += new EventHandler(_hasexpiry_CheckedChanged);
            tr2c2.Controls.Add(_hasexpiry);

            TableCell tr2c3a = new TableCell();
            tr2c3a.ID = "R2C3A";
            tr2c3a.Visible = true;
            tr2c3a.Text = "&nbsp;";
            tr2.Controls.Add(tr2c3a);

            TableCell tr2c3b = new TableCell();
            tr2c3b.ID = "R2C3B";
            tr2c3b.Visible = false;
            tr2.Controls.Add(tr2c3b);
            _publishUntil = new DateInput();
            _publishUntil.ID = "PUBLISHUNTIL";
            _publishUntil.Type = DateInputType.WITHTIME;
            tr2c3b.Controls.Add(_publishUntil);
            _publishUntilValidator = new DateInputValidator();
            _publishUntilValidator.ID = "PUBLISHUNTILVALIDATOR";
            _publishUntilValidator.ControlToValidate = "PUBLISHUNTIL";
            _publishUntilValidator.Enabled = false;
            _publishUntilValidator.Display = ValidatorDisplay.None;
            _publishUntilValidator.ErrorMessage = "If expiring content, you must specify the date to expire it";
            tr2c3b.Controls.Add(_publishUntilValidator);

            //Do action on expiry: delete, hide or move

            TableRow tr3 = new TableRow();
            tr3.ID = "ROW3";
            // Rows 3 and 4 start hidden. Row 3 appears only while expiry is checked, and row 4
            // only when the chosen action is MOVETONODE as well.
            tr3.Visible = false;
            tab.Controls.Add(tr3);

            TableCell tr3c1 = new TableCell();
            tr3c1.ID = "R3C1";
            tr3c1.Text = "On Expiry:";
            tr3.Controls.Add(tr3c1);

            TableCell tr3c2 = new TableCell();
            tr3c2.ID = "R3C2";
            tr3c2.ColumnSpan = 2;
            tr3.Controls.Add(tr3c2);
            _expiryAction = new DropDownList();
            _expiryAction.Width = new Unit(300, UnitType.Pixel);
            _expiryAction.ID = "EXPIRYACTION";
            _expiryAction.AutoPostBack = true;
            _expiryAction.SelectedIndexChanged += new EventHandler(_expiryAction_SelectedIndexChanged);
            _expiryAction.Items.Clear();
            // GetSelectedExpiry parses these values and casts them to ContentExpiryMode, so each
            // value must equal the integer of the enum member it stands for.
            _expiryAction.Items.Add(new ListItem("Do Nothing", "-1"));
            _expiryAction.Items.Add(new ListItem("Delete Content", "0"));
            _expiryAction.Items.Add(new ListItem("Move to child of node", "1"));
            tr3c2.Controls.Add(_expiryAction);

            //Do action on expiry: move, where to move

            TableRow tr4 = new TableRow();
            tr4.ID = "ROW4";
            tr4.Visible = false;
            tab.Controls.Add(tr4);

            TableCell tr4c1 = new TableCell();
            tr4c1.ID = "R4C1";
            tr4c1.Text = "Move to child of node:";
            tr4c1.Wrap = false;
            tr4.Controls.Add(tr4c1);

            TableCell tr4c2 = new TableCell();
            tr4c2.ID = "R4C2";
            tr4c2.ColumnSpan = 2;
            tr4.Controls.Add(tr4c2);
            _expiryMoveLink = new ContentLink();
            _expiryMoveLink.ID = "EXPIRYMOVELINK";
            // With CanClear off, the link renders no clear button. The validator below is enabled
            // only while moving is the chosen action.
            _expiryMoveLink.CanClear = false;
            _expiryMoveLink.Width = new Unit(300, UnitType.Pixel);
            tr4c2.Controls.Add(_expiryMoveLink);
            _expiryMoveLinkValidator = new ContentLinkValidator();
            _expiryMoveLinkValidator.ID = "EXPIRYMOVELINKVALIDATOR";
            _expiryMoveLinkValidator.Enabled = false;
            _expiryMoveLinkValidator.ControlToValidate = "EXPIRYMOVELINK";
            _expiryMoveLinkValidator.Display = ValidatorDisplay.None;
            _expiryMoveLinkValidator.ErrorMessage = "To move the content on expiry you must select which node to move the content to";
            tr4c2.Controls.Add(_expiryMoveLinkValidator);
        }

        private void _hasstart_CheckedChanged(object sender, EventArgs e)
        {
            EnsureChildControls();
            TableCell c1 = (TableCell)FindControl("R1C3A");
            TableCell c2 = (TableCell)FindControl("R1C3B");
            // Leaves everything unchanged if the cells cannot be found.
            if (c1 == null || c2 == null) return;
            if (_hasstart.Checked)
            {
                c1.Visible = false;
                c2.Visible = true;
                _publishFromValidator.Enabled = true;
            }
            else
            {
                c1.Visible = true;
                c2.Visible = false;
                _publishFromValidator.Enabled = false;
            }
        }
        
        private void _hasexpiry_CheckedChanged(object sender, EventArgs e)
        {
            EnsureChildControls();
            TableCell c1 = (TableCell)FindControl("R2C3A");
            TableCell c2 = (TableCell)FindControl("R2C3B");
            TableRow r3 = (TableRow)FindControl("ROW3");
            TableRow r4 = (TableRow)FindControl("ROW4");
            if (c1 == null || c2 == null || r3 == null) return;
            if (_hasexpiry.Checked)
            {
                c1.Visible = false;
                c2.Visible = true;
                _publishUntilValidator.Enabled = true;
                r3.Visible = true;
                r4.Visible = false;
                // Row 4 is hidden first and shown again only if the dropdown already holds
                // MOVETONODE. GetSelectedExpiry can report that now because _hasexpiry is checked
                // at this point.
                if (GetSelectedExpiry() == ContentExpiryMode.MOVETONODE) r4.Visible = true;
            }
            else
            {
                c1.Visible = true;
                c2.Visible = false;
                // Unchecking hides the expiry date cell and both expiry rows, and disables the
                // date validator.
                _publishUntilValidator.Enabled = false;
                r3.Visible = false;
                r4.Visible = false;
            }
        }

        private void _expiryAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one does not call EnsureChildControls. It relies on
            // the controls already existing, as they do when it is called from the ExpiryAction
            // setter or raised by the dropdown.
            TableRow row = (TableRow)FindControl("ROW4");
            if (row == null) return;
            // While the expiry box is unchecked this is NOTHING, so row 4 stays hidden and the
            // move validator stays off even if the dropdown holds the move item.
            ContentExpiryMode mode = GetSelectedExpiry();
            if (mode == ContentExpiryMode.MOVETONODE)
            {
                row.Visible = true;
                _expiryMoveLinkValidator.Enabled = true;
            }
            else
            {
                row.Visible = false;
                _expiryMoveLinkValidator.Enabled = false;
            }
        }

        /// <summary>
        /// Using the current selection on the UI, get the expiry action enum
        /// </summary>
        /// <returns></returns>
        protected ContentExpiryMode GetSelectedExpiry()
        {
            ContentExpiryMode expiryMode = ContentExpiryMode.NOTHING;
            // Checked first, so an unchecked expiry box wins over any dropdown selection.
            if (!_hasexpiry.Checked) return expiryMode;
            try
            {
                // A selected value that does not parse as an integer falls back to NOTHING instead
                // of throwing.
                expiryMode = (ContentExpiryMode)int.Parse(_expiryAction.SelectedValue);
            }
            catch { expiryMode = ContentExpiryMode.NOTHING; }
            return expiryMode;
        }

        /// <summary>
        /// Save the relevant properties to the object
        /// </summary>
        /// <param name="save"></param>
        public void QuickSave(ref ContentObject save)
        {
            // Every value is copied whether or not its checkbox is set, so both dates are read
            // from their inputs even when they are not in use.
            save.HasEmbargoStart = HasEmbargoStart;
            save.PublishStartDT = PublishStartDT;
            save.HasEmbargoEnd = HasEmbargoEnd;
            save.PublishUntilDT = PublishUntilDT;
            save.ExpiryActionID = ExpiryAction;
            save.ExpiryActionDataID = ExpiryActionDataID;
        }

        /// <summary>
        /// Load the specified ContentObject into the correct fields
        /// </summary>
        /// <param name="load"></param>
        public void QuickLoad(ContentObject load)
        {
            // Order matters here. HasEmbargoEnd must be set before ExpiryAction, because the
            // dropdown handler asks GetSelectedExpiry, which answers NOTHING until the expiry box
            // is checked. Set the other way round, a stored move action would leave row 4 and its
            // validator off.
            HasEmbargoStart = load.HasEmbargoStart;
            PublishStartDT = load.PublishStartDT;
            HasEmbargoEnd = load.HasEmbargoEnd;
            PublishUntilDT = load.PublishUntilDT;
            ExpiryAction = load.ExpiryActionID;
            ExpiryActionDataID = load.ExpiryActionDataID;
        }
    }
}
