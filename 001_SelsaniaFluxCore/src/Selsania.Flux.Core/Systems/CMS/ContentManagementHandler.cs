/*
 * Resolves the data dictionary keys, a task's view and edit form URLs and the Publish action
 * against the content node whose ID is the workflow data ID. Each member builds a new
 * ContentManager with true and fetches the node again, so nothing is cached between calls.
 */
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.Workflow.Attribs;
using Selsania.Flux.Core.Systems.Workflow.BaseHandlers;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Info;

namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// The "ContentManagement" workflow handler that ContentManager starts when content is submitted for approval.
    /// </summary>
    public class ContentManagementHandler : FluxBaseHandler
    {
        public override WorkflowDataDictionaryDescriptor GetDataDictionary()
        {
            WorkflowDataDictionaryDescriptor desc = new WorkflowDataDictionaryDescriptor();
            desc.Add("NodeTitle", "The title of the content");
            desc.Add("NodeName", "The name of the content node");
            desc.Add("NodePath", "The path of the content node");
            return desc;
        }

        public override string DataDictionaryItem(string Key, int DataID)
        {
            // A node that is not found gives "" for every key, as does any key other than the
            // three declared in GetDataDictionary.
            ContentObject obj = new ContentManager(true).AdxGetByID(DataID);
            if (obj == null)
                return "";
            if (Key == "NodeTitle")
                return obj.NodeTitle;
            if (Key == "NodeName")
                return obj.NodeName;
            // The two values are joined with no separator, e.g. path "/news/" and name "item" give
            // "/news/item".
            if (Key == "NodePath")
                return obj.NodePath + obj.NodeName;
            return "";
        }

        public override string GetViewURL(Task task)
        {
            return FormURL(task, false);
        }

        public override string GetEditURL(Task task)
        {
            return FormURL(task, true);
        }

        // The content type's WFEditForm or WFViewForm for the task's content node
        private string FormURL(Task task, bool edit)
        {
            ContentObject obj = new ContentManager(true).AdxGetByID(task.FK_DataID);
            // No node, or a node without a type template, gives "" instead of a URL.
            if (obj == null || obj.TypeTemplate == null)
                return "";
            string form = edit ? obj.TypeTemplate.WFEditForm : obj.TypeTemplate.WFViewForm;
            // E.g. form "/forms/edit.aspx", data ID 12 and task 7 give
            // "/forms/edit.aspx?ID=12&TaskID=7".
            return string.Format("{0}?ID={1}&TaskID={2}", form, task.FK_DataID, task.PK_ID);
        }

        [WorkflowMethod("Publish the content")]
        public void Publish(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag)
        {
            // Only DataID is used and the other arguments are ignored; -1 goes to PublishVersion
            // as its second argument.
            new ContentManager(true).PublishVersion(DataID, -1);
        }
    }
}
