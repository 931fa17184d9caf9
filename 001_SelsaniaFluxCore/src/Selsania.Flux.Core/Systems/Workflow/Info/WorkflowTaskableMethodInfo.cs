using System.Collections;

namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// The metadata which describes a method to execute during a particular task.
	/// </summary>
	public class WorkflowTaskableMethodInfo
	{

		private string methodName = "";
		private string friendlyName = "";

		public string MethodName { get { return methodName; } set { methodName = value; } }
		public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }

		/// <summary>
		/// Arguments are stored as given, so a null replaces the empty-string defaults.
		/// </summary>
		public WorkflowTaskableMethodInfo(string sMethodName, string sFriendlyName)
		{
			methodName = sMethodName;
			friendlyName = sFriendlyName;
		}
	}

	/// <summary>
	/// Untyped ArrayList, so it accepts any object, not only WorkflowTaskableMethodInfo.
	/// </summary>
	public class WorkflowTaskableMethodInfos : ArrayList
	{
		public WorkflowTaskableMethodInfos() {}
	}
}
