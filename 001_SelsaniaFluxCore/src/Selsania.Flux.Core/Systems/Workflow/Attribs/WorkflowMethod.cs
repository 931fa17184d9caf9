using System;

namespace Selsania.Flux.Core.Systems.Workflow.Attribs
{
    /// <summary>
    /// This attribute defines a handler method the workflow can run (process starts and exit actions).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WorkflowMethod : Attribute
    {
        private string friendlyMethodName;
        private string configurationClassName = "";
        /// <summary>
        /// The method friendly name.
        /// </summary>
        public string FriendlyMethodName { get { return friendlyMethodName; } }
        /// <summary>
        /// The type name of the IWorkflowHandlerMethodConfig that configures the method, or "" for none.
        /// </summary>
        public string ConfigurationClassName { get { return configurationClassName; } }

        /// <summary>
        /// Creates this attribute for a method without configuration.
        /// </summary>
        /// <param name="sFriendlyMethodName"></param>
        public WorkflowMethod(string sFriendlyMethodName)
        {
            this.friendlyMethodName = sFriendlyMethodName;
        }

        /// <summary>
        /// Creates this attribute for a method configured by the given class.
        /// </summary>
        /// <param name="sFriendlyMethodName"></param>
        /// <param name="sConfigurationClassName"></param>
        public WorkflowMethod(string sFriendlyMethodName, string sConfigurationClassName)
        {
            this.friendlyMethodName = sFriendlyMethodName;
            this.configurationClassName = sConfigurationClassName;
        }
    }
}
