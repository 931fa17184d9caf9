namespace Selsania.Flux.Core.Systems.Workflow.Interfaces
{
	/// <summary>
	/// A user control that edits the configuration (property bag) of a workflow method.
	/// </summary>
	public interface IWorkflowConfigControl
	{
		void SetWorkflow(string HandlerID, int DefinitionID, int ProcessID);
		/// <summary>
		/// The property bag passes as a string between Serialise and DeSerialise.
		/// </summary>
		string Serialise();
		void DeSerialise(string XmlDatapacket);
	}
}
