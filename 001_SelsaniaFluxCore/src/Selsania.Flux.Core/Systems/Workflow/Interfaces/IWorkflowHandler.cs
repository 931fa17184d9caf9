/*
 * Lists what a handler must answer: whether a definition may be edited or deleted, which operators
 * and groups can be tasked, the data dictionary and its value per data ID, and the edit and view
 * URLs of a task.
 */
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Info;

namespace Selsania.Flux.Core.Systems.Workflow.Interfaces
{
	/// <summary>
	/// A workflow handler, as the WorkflowEngine calls it.
	/// </summary>
	public interface IWorkflowHandler
	{
		bool CanBeEdited(int DefinitionID);
		bool CanBeDeleted(int DefinitionID);
		WorkflowTaskableOperators GetTaskableOperators();
		WorkflowTaskableGroups GetTaskableGroups();
		WorkflowTaskableGroup GetTaskableGroup(int GroupID);
		WorkflowTaskableOperator GetTaskableOperator(int OperatorID);
		void OnDeleteWorkflowDefinition(int DefinitionID);
		/// <summary>
		/// Returns the text for one dictionary key of the item with DataID. FluxBaseHandler returns
		/// "" for every key.
		/// </summary>
		string DataDictionaryItem(string Key, int DataID);
		WorkflowDataDictionaryDescriptor GetDataDictionary();
		string GetEditURL(Task task);
		string GetViewURL(Task task);
	}
}
