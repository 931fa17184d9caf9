using System;

namespace Selsania.Flux.Core.Systems.Workflow.Attribs
{
    /// <summary>
    /// This attribute defines a user interface method on a tasking.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WorkflowMethodUI : Attribute
    {
        /// <summary>
        /// Only methods can carry this attribute. The friendly name is fixed by the constructor and
        /// cannot be changed afterwards.
        /// </summary>
        private string friendlyMethodName;
        /// <summary>
        /// The method friendly name.
        /// </summary>
        public string FriendlyMethodName { get { return friendlyMethodName; } }

        /// <summary>
        /// Creates this attribute.
        /// </summary>
        /// <param name="sFriendlyMethodName"></param>
        public WorkflowMethodUI(string sFriendlyMethodName)
        {
            this.friendlyMethodName = sFriendlyMethodName;
        }
    }
}
