using System.Collections;
using System.Web.UI;

namespace Selsania.Flux.Core.Systems.Workflow.Interfaces
{
	/// <summary>
	/// The configuration object of a workflow method: builds its form controls and (de)serialises its property bag.
	/// </summary>
	public interface IWorkflowHandlerMethodConfig
	{
		/// <summary>
		/// GetConfigObjectForMethod builds implementers through a public parameterless constructor.
		/// </summary>
		ArrayList AddFormControls(Page CallingPage, string HandlerID, int DefinitionID, int ProcessID);
		string Serialise();
		void DeSerialise(string XmlDatapacket);
	}
}
