/*
 * Data grid with preset colours, ten-row paging, a hidden pager and manual columns, which adds
 * header sorting, click-to-select rows and hover highlighting. OnInit wires the item and sort
 * handlers. The sort column and direction live in ViewState: clicking the current sort column
 * flips the direction, another column starts ascending, and either way SortDirectionCommand is
 * raised with the new sort. A row click posts back "SelectRow|index" to RaisePostBackEvent, which
 * changes SelectedIndex and raises SelectedIndexChanged. BindJavascript queues scripts that are
 * attached to named controls in each data row as it is bound.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Selsania.Flux.Core;
using Selsania.Flux.Core.Services.Security;
using Selsania.Flux.Core.UI.Controls.Base;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.UI.Controls {
	public class StandardDataGrid : BaseDataGrid, IPostBackEventHandler{
	#region Properties
		// start sort is defined by a developer and is used when no sort has been chosen yet
		public string StartSort { 
			get { return (string)ViewState["startsort"]; }
			set { ViewState["startsort"] = value; }
		}
 		public string CurrentSort { 
			get {
				string currentSort = (string)ViewState["cs"];
				// StartSort is used only until something is stored under "cs".
				if(currentSort == null) currentSort = StartSort;
				return currentSort;
			}
			set {
				ViewState["cs"] = value;
			}
		}
		public DataSortDirection CurrentSortDirection { 
			get {
				string cs = (string)ViewState["csd"];
				if(cs == null) return DataSortDirection.ASCENDING;
				else {
					try {
						// Stored as the enum name and parsed ignoring case; an unknown name falls
						// back to ASCENDING.
						return (DataSortDirection)Enum.Parse(typeof(DataSortDirection),cs, true);
					} catch {
						return DataSortDirection.ASCENDING;
					}
				}
			}
			set {
				ViewState["csd"] = value.ToString();
			}
		}
		/// <summary>
		/// Backing delegate for SortDirectionCommand, raised only from DataGridSort.
		/// </summary>
		private OnSortDirectionCommand SortDirectionCommandE;

		public delegate void OnSortDirectionCommand(object source,  string SortExpression, DataSortDirection Direction);
        public event OnSortDirectionCommand SortDirectionCommand 
        {
            add 
            { 
                SortDirectionCommandE += value;
            }
            remove 
            {
                SortDirectionCommandE -= value;
            }
        }
		/// <summary>
		/// Defaults: selecting a row by click is on, deselecting it with a second click is off, and
		/// hover handlers are on.
		/// </summary>
		public bool ClickRowSelect {
			get {
				object b = ViewState["ClickRowSelect"];
				if(b==null) return true;
				else return (bool)b;
			}
			set {
				ViewState["ClickRowSelect"] = value;
			}
		}
		public bool ClickRowDeselect {
			get {
				object b = ViewState["ClickRowDeSelect"];
				if(b==null) return false;
				else return (bool)b;
			}
			set {
				ViewState["ClickRowDeSelect"] = value;
			}
		}
		public bool MouseOverRows {
			get {
				object b = ViewState["MOR"];
				if(b==null) return true;
				else return (bool)b;
			}
			set {
				ViewState["MOR"] = value;
			}
		}
		#endregion
		public StandardDataGrid() {
			ItemStyle.BackColor = StandardColours.ItemBack;
			ItemStyle.ForeColor = StandardColours.ItemFore;
			ItemStyle.VerticalAlign = VerticalAlign.Top;

			AlternatingItemStyle.BackColor = StandardColours.AltItemBack;
			AlternatingItemStyle.ForeColor = StandardColours.AltItemFore;
			AlternatingItemStyle.VerticalAlign = VerticalAlign.Top;

			SelectedItemStyle.BackColor = StandardColours.SelItemBack;
			SelectedItemStyle.ForeColor = StandardColours.SelItemFore;
			SelectedItemStyle.VerticalAlign = VerticalAlign.Top;

			HeaderStyle.BackColor = StandardColours.HeaderBack;
			HeaderStyle.ForeColor = StandardColours.HeaderFore;
			HeaderStyle.Font.Bold = true;
			HeaderStyle.Height = new Unit("30px");

			PagerStyle.Visible = false;

			this.BackColor = System.Drawing.Color.White;
			this.BorderColor = System.Drawing.Color.Silver;
			this.BorderStyle = BorderStyle.None;
			this.CellPadding = 8;
			this.CellSpacing = 0;
			this.GridLines = GridLines.Horizontal;
			this.Width = new Unit("100%");

			PageSize = 10;
			AllowPaging = true;
			AutoGenerateColumns = false;

		}
		private class JSBinding {
			public string ControlID;
			public string EventAttribute;
			public string Javascript;
		}
		/// <summary>
		/// Bindings are held only in memory, not in ViewState, so they apply to rows bound after
		/// BindJavascript is called in the same request.
		/// </summary>
		ArrayList jsBindings = new ArrayList();
		public void BindJavascript(string ControlID, string EventName, string Javascript) {
			JSBinding j = new JSBinding();
			j.ControlID=ControlID;
			j.EventAttribute = EventName;
			j.Javascript = Javascript;
			jsBindings.Add(j);
		}

		private void BindJavascripts(object sender, DataGridItemEventArgs e) {
			// Header, footer, pager and separator items are skipped; only data rows get bindings.
			if(e.Item.ItemType == ListItemType.AlternatingItem || 
				e.Item.ItemType == ListItemType.EditItem ||
				e.Item.ItemType == ListItemType.Item ||
				e.Item.ItemType == ListItemType.SelectedItem) {
				foreach(JSBinding j in jsBindings) {
					Control c = e.Item.FindControl(j.ControlID);
					// A row is skipped when it lacks the named control or when that control is not
					// a WebControl.
					if (c is WebControl) {
						WebControl wb = (WebControl) c;
						wb.Attributes.Add(j.EventAttribute, j.Javascript);
					}
				}
			}
		} 
		protected override void OnInit(EventArgs e) {
			this.LoadClientScript("StandardDataGrid/StandardDataGrid.js", "Selsania.Flux.Core.UI.Controls.StandardDataGrid");
			ItemDataBound += new DataGridItemEventHandler(BindJavascripts);
			ItemDataBound += new DataGridItemEventHandler(BindRowClickAttributes);
			// ItemDataBound runs only when data is bound, while ItemCreated also runs when rows
			// are rebuilt from view state, so header arrows and hover handlers are added in both
			// cases.
			ItemCreated += new DataGridItemEventHandler(StandardDataGrid_ItemCreated);
			SortCommand += new DataGridSortCommandEventHandler(DataGridSort);
			base.OnInit (e);
		}

		private void BindRowClickAttributes(object sender, DataGridItemEventArgs e) {
			if(!ClickRowSelect) return;
			if(e.Item.ItemType == ListItemType.AlternatingItem || 
				e.Item.ItemType == ListItemType.EditItem ||
				e.Item.ItemType == ListItemType.Item ||
				e.Item.ItemType == ListItemType.SelectedItem) {
				// Example: the row at ItemIndex 3 posts back "SelectRow|3" to this grid.
				e.Item.Attributes.Add("onclick", this.Page.ClientScript.GetPostBackEventReference(this, "SelectRow|" + e.Item.ItemIndex)); 
			}
		}
		#region IPostBackEventHandler Members
		public void RaisePostBackEvent(string eventArgument) {
			if(eventArgument.StartsWith("SelectRow|")) {
				// its a request to select a row
				int index = -1;
				try {
					string[] splitted = eventArgument.Split(new char[]{'|'});
					// A missing or non-numeric index becomes -1, meaning no selection.
					index = int.Parse(splitted[1]);
				} catch {
					index = -1;
				}
				// Any new index, including -1 from bad input, replaces the selection and raises
				// SelectedIndexChanged.
				if(SelectedIndex != index) {
					SelectedIndex = index;
					this.OnSelectedIndexChanged(EventArgs.Empty);
				} else {
					// Clicking the row that is already selected clears the selection only when
					// ClickRowDeselect is on; otherwise nothing changes and no event fires.
					if(ClickRowDeselect) {
						SelectedIndex = -1;
						this.OnSelectedIndexChanged(EventArgs.Empty);
					}
				}
			}
		}
		#endregion
		// events
		private void DataGridSort(object source, DataGridSortCommandEventArgs e) {
			if(e.SortExpression == CurrentSort) {
				// as we are being asked to sort by a column that is already to be sorted, swap the direction 
				// round of the sort...
				CurrentSortDirection = CurrentSortDirection == DataSortDirection.ASCENDING ? DataSortDirection.DESCENDING : DataSortDirection.ASCENDING;
				
				if(SortDirectionCommandE != null) 
					SortDirectionCommandE(this, CurrentSort, CurrentSortDirection);
			} else {
				CurrentSort = e.SortExpression;
				CurrentSortDirection = DataSortDirection.ASCENDING;
				if(SortDirectionCommandE != null) 
					SortDirectionCommandE(this, CurrentSort, CurrentSortDirection);
			}
		}
		private void StandardDataGrid_ItemCreated(object sender, DataGridItemEventArgs e) {
			if(e.Item.ItemType == ListItemType.Header) {
				foreach(TableCell tableCell in e.Item.Cells) {
					if (tableCell.Controls.Count > 0) {
						if(tableCell.Controls[0] is LinkButton) {
							LinkButton l = (LinkButton) tableCell.Controls[0];
							// DataGrid renders sortable headers as LinkButtons whose CommandName
							// is Sort and whose CommandArgument is the sort expression.
							if(l.CommandName.ToUpper() == "SORT") {
								if(l.CommandArgument == CurrentSort) {
									// build the content
									l.Text  = l.Text + "<img src='" + Selsania.Flux.Core.Services.FluxClient.ClientHelper.GetFluxClientFile("StandardDataGrid/Img/" + CurrentSortDirection.ToString() + ".gif") + "' width='18' height='8' border='0' align='middle'/>";
									// Only the first header that matches CurrentSort gets the
									// arrow.
									return;
								}
							}
						}
					}
				}
			} else {
				if(MouseOverRows) {
					// Selected rows and rows being edited get no hover handlers.
					if(e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem ) {
                        e.Item.Attributes.Add("onmouseover", "StandardDataGrid_RowOver(this);");
						e.Item.Attributes.Add("onmouseout", "StandardDataGrid_RowOut(this);");
					}
				}
			}
		}
	}
}
