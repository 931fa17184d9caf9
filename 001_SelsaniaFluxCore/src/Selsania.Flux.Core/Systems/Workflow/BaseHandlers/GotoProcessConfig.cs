/*
 * Builds the configuration form for a workflow step that opens another process, and saves or
 * restores the chosen target as a property-bag packet. Serialise and DeSerialise both use the
 * dropdown that AddFormControls creates, so AddFormControls has to run on the instance first,
 * because until then that field is null.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Collections;


using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Extensions.Codons;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;
using Selsania.Flux.Core.UI.Controls;

namespace Selsania.Flux.Core.Systems.Workflow.BaseHandlers
{
	public class GotoProcessConfig : IWorkflowHandlerMethodConfig
	{
		private ArrayList controls = new ArrayList();
		private ShadePadBox spb;
		private Table ContainerTable;
		private TableRow ContainerRow;
		private TableCell CaptionCell;
		private TableCell DataCell;
		private DropDownList OtherProcesses;
		
		/// <summary>
		/// Each call rebuilds every control and clears the same ArrayList before refilling it, so a
		/// list returned by an earlier call is emptied too.
		/// </summary>
		public ArrayList AddFormControls(Page CallingPage, string HandlerID, int DefinitionID, int ProcessID)
		{
			controls.Clear();
			spb = new ShadePadBox();
			ContainerTable = new Table();
			ContainerRow = new TableRow();
			CaptionCell = new TableCell();
			DataCell = new TableCell();
			ContainerTable.Controls.Add(ContainerRow);
			ContainerRow.Controls.Add(CaptionCell);
			ContainerRow.Controls.Add(DataCell);
			CaptionCell.Text = "Select process to open:";
			CaptionCell.CssClass = "FormCaption";

			OtherProcesses = new DropDownList();
			Processes ps = new Processes();
			// Only processes that share the given definition are offered; each item shows the
			// process name and carries its PK_ID as the value.
			Process[] otherProcesses = ps.GetProcessByDefinitionID( DefinitionID );
			foreach( Process p in otherProcesses )
			{
				OtherProcesses.Items.Add( new ListItem(p.ProcessName, p.PK_ID.ToString()) );
			}
			DataCell.Controls.Add( OtherProcesses );

			spb.Controls.Add(ContainerTable);
			controls.Add(spb);
			return controls;
		}
				
		public string Serialise()
		{
			Services.XML.PropertyBag propBag = new Services.XML.PropertyBag();
			propBag.Add("GotoProcessID", OtherProcesses.SelectedValue);
			return propBag.Serialise();
		}

		public void DeSerialise(string XmlDatapacket)
		{
			Services.XML.PropertyBag propBag = new Services.XML.PropertyBag(XmlDatapacket);
			// A stored id that matches no listed item makes the SelectedValue setter throw, and
			// the empty catch keeps the dropdown's default selection.
			try
			{
				this.OtherProcesses.SelectedValue = propBag.Get("GotoProcessID", "" );
			}
			catch
			{
			}
		}
	}
}
