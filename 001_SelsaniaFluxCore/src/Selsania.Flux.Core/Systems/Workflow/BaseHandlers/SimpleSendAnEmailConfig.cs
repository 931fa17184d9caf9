/*
 * Builds the configuration form for an email-sending workflow step and converts its three fields
 * to and from a PropertyBag string. AddFormControls creates a ShadePadBox holding a two-column
 * table with To, Subject and a multi-line body box. It must run before Serialise or DeSerialise,
 * because those read and write the text boxes it creates. The values are stored under the keys
 * ToEmail, SubjectLine and Body.
 */
using Selsania.Flux.Core.Systems.Workflow.Interfaces;
using Selsania.Flux.Core.Services.Security;
using System.Web.UI;
using System.Collections;
using Selsania.Flux.Core.Services.XML;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.UI.Controls;

namespace Selsania.Flux.Core.Systems.Workflow.BaseHandlers {
	public class SimpleSendAnEmailConfig : IWorkflowHandlerMethodConfig {
		ShadePadBox spb;
		Table ContainerTable;
		TableRow ToRow;
		TableCell ToCaptionCell;
		TableCell ToDataCell;
		TextBox ToField;

		TableRow SubjectRow;
		TableCell SubjectCaptionCell;
		TableCell SubjectDataCell;
		TextBox SubjectField;

		TableRow BodyCaptionRow;
		TableCell BodyCaptionCell;

		TableRow BodyDataRow;
		TableCell BodyDataCell;
		TextBox BodyField;

		public ArrayList AddFormControls(System.Web.UI.Page CallingPage, string HandlerID, int DefinitionID, int ProcessID) {
			// The same ArrayList instance is returned on every call, so clearing it also empties
			// any list a caller kept from an earlier call; afterwards it holds only the new box.
			controls.Clear();
			spb = new ShadePadBox();
			ContainerTable = new Table();
			ContainerTable.CellSpacing = 0;
			ContainerTable.CellPadding = 5;
			ContainerTable.Width = new Unit("100%");
			spb.Controls.Add(ContainerTable);
			ToRow = new TableRow();
			ToCaptionCell = new TableCell();
			ToCaptionCell.Text = "To:";
			ToCaptionCell.Wrap = false;
			ToDataCell = new TableCell();
			// The 100% width on the data cell shrinks the caption column to its text, and Wrap =
			// false keeps that text on one line.
			ToDataCell.Width = new Unit("100%");
			ToField = new TextBox();
			ToField.Width = new Unit("100%");
			ContainerTable.Controls.Add(ToRow);
			ToRow.Controls.Add(ToCaptionCell);
			ToRow.Controls.Add(ToDataCell);
			ToDataCell.Controls.Add(ToField);

			SubjectRow = new TableRow();
			SubjectCaptionCell = new TableCell();
			SubjectCaptionCell.Text = "Subject:";
			SubjectCaptionCell.Wrap = false;
			SubjectDataCell = new TableCell();
			SubjectField = new TextBox();
			SubjectField.Width = new Unit("100%");
			ContainerTable.Controls.Add(SubjectRow);
			SubjectRow.Controls.Add(SubjectCaptionCell);
			SubjectRow.Controls.Add(SubjectDataCell);
			SubjectDataCell.Controls.Add(SubjectField);

			BodyCaptionRow = new TableRow();
			BodyCaptionCell = new TableCell();
			BodyCaptionCell.Text = "Email Body:";
			// Spans both the caption column and the field column of the rows above.
			BodyCaptionCell.ColumnSpan = 2;
			ContainerTable.Controls.Add(BodyCaptionRow);
			BodyCaptionRow.Controls.Add(BodyCaptionCell);

			BodyDataRow = new TableRow();
			BodyDataCell = new TableCell();
			BodyDataCell.ColumnSpan = 2;
			BodyField = new TextBox();
			BodyField.Width = new Unit("100%");
			BodyField.Height = new Unit("300px");
			BodyField.TextMode = TextBoxMode.MultiLine;
			
			ContainerTable.Controls.Add(BodyDataRow);
			BodyDataRow.Controls.Add(BodyDataCell);
			BodyDataCell.Controls.Add(BodyField);

			controls.Add(spb);
			return controls;
		}

		public string Serialise() {
			PropertyBag pb = new PropertyBag();
			pb.Add("ToEmail", ToField.Text);
			pb.Add("SubjectLine", SubjectField.Text);
			pb.Add("Body", BodyField.Text);
			return pb.Serialise();
		}

		public void DeSerialise(string XmlDatapacket) {
			PropertyBag pb = new PropertyBag(XmlDatapacket);
			// A key missing from the packet leaves its field empty instead of failing.
			ToField.Text = pb.Get("ToEmail", "");
			SubjectField.Text = pb.Get("SubjectLine", "");
			BodyField.Text = pb.Get("Body", "");
		}

		/// <summary>
		/// Filled by AddFormControls with the single ShadePadBox that is returned to the caller.
		/// </summary>
		ArrayList controls = new ArrayList();
	}
}
