using System;

namespace Selsania.Flux.Core.Systems.Workflow.Attribs
{
    /// <summary>
    /// This attribute defines a handler method that returns the users or groups to task.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WorkflowTaskableMethod : Attribute
    {
        private string friendlyMethodName;
        /// <summary>
        /// The method friendly name.
        /// </summary>
        public string FriendlyMethodName { get { return friendlyMethodName; } }

        /// <summary>
        /// Creates this attribute.
        /// </summary>
        /// <param name="sFriendlyMethodName"></param>
        public WorkflowTaskableMethod(string sFriendlyMethodName)
        {
            this.friendlyMethodName = sFriendlyMethodName;
        }
    }
}
