/*
 * Supplies the design-mode controls for configuring an email-sending workflow step by loading a
 * user control, and passes serialise and deserialise calls through to it. AddFormControls must run
 * first, because it sets the hosted control that Serialise and DeSerialise use; while that is null
 * they return an empty string or do nothing.
 */
using System;
using System.Collections;
using System.Xml.XPath;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;


namespace Selsania.Flux.Core.Systems.Workflow.BaseHandlers
{
	/// <summary>
	/// This will return a set of controls for design mode
	/// - used by all workflow handlers
	/// </summary>
	public class SendAnEmailConfig : IWorkflowHandlerMethodConfig
	{
		private IWorkflowConfigControl HostedControl;
		private ArrayList controls = new ArrayList();
		
		public ArrayList AddFormControls( Page CallingPage, string HandlerID, int DefinitionID, int ProcessID)
		{
			// The same list is reused across calls, so clearing it keeps controls from an earlier
			// call out of the result.
			controls.Clear();
			
			try 
			{
				Control tempControl = CallingPage.LoadControl("~/admin/Private/Config/Workflow/SendEmailConfig.ascx");
				
				if (tempControl is IWorkflowConfigControl) 
				{
					HostedControl = (IWorkflowConfigControl) tempControl;
					controls.Add(tempControl);
					HostedControl.SetWorkflow( HandlerID, DefinitionID, ProcessID );
				}
				else 
					throw new Exception("Config control is not an IWorkflowConfigControl");
			}
			catch (Exception ex)
			{
				// On any failure the error text is added as a bold red label, and later serialise
				// calls become no-ops.
				HostedControl = null;
				Label ctrlNotice = new Label();
				ctrlNotice.ForeColor = System.Drawing.Color.Red;
				ctrlNotice.Font.Bold = true;
				ctrlNotice.Text = ex.Message;
				controls.Add(ctrlNotice);
			}
			
			return controls;
		}
		
		public string Serialise()
		{
			if( HostedControl != null )
				return HostedControl.Serialise();
			return "";
		}
		
		public void DeSerialise( string XmlDatapacket )
		{
			if( HostedControl != null )
				HostedControl.DeSerialise( XmlDatapacket );
		}
	}
}
