namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// The metadata which describes a handler method that returns the user interface of an exit path.
	/// </summary>
	public class WorkflowUIMethodInfo
	{

		private string methodName = "";
		private string friendlyName = "";

		public string MethodName { get { return methodName; } set { methodName = value; } }
		public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }

		public WorkflowUIMethodInfo(string sMethodName, string sFriendlyName)
		{
			methodName = sMethodName;
			friendlyName = sFriendlyName;
		}
	}
}
