namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// The metadata which describes a handler method run by the workflow, with its optional configuration class.
	/// </summary>
	public class WorkflowMethodInfo
	{

		private string methodName = "";
		private string friendlyName = "";
		private string configClass = "";

		public string MethodName { get { return methodName; } set { methodName = value; } }
		public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }
		public string ConfigClass { get { return configClass; } set { configClass = value; } }
		public bool HasConfig { get { return configClass != ""; } }

		public WorkflowMethodInfo(string sMethodName, string sFriendlyName, string sConfigClass)
		{
			methodName = sMethodName;
			friendlyName = sFriendlyName;
			configClass = sConfigClass;
		}
	}
}
