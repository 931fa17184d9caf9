namespace Selsania.Flux.Core.Systems.Workflow.Info
{
	/// <summary>
	/// Used in the UI - returns a single taskable operator for the UI
	/// </summary>
	public class WorkflowTaskableOperator
	{
		/// <summary>
		/// Starts at -1 until assigned; the setter accepts any value unchecked.
		/// </summary>
		private int _OperatorID				= -1;
		/// <summary>
		/// Public parameter holding the operator ID of the user
		/// </summary>
		public int OperatorID
		{
			get {return _OperatorID;}
			set {_OperatorID = value;}
		}


		/// <summary>
		/// Defaults to an empty string rather than null.
		/// </summary>
		private string _OperatorName		= "";
		/// <summary>
		/// Public parameter holding the operator name of the user
		/// </summary>
		public string OperatorName
		{
			get {return _OperatorName;}
			set {_OperatorName = value;}
		}

		private string _Email			= "";
		/// <summary>
		/// Public parameter holding the email address of the operator
		/// </summary>
		public string Email
		{
			get {return _Email;}
			set {_Email = value;}
		}

	}

	/// <summary>
	/// Used in the UI - basic collection of taskableoperator objects
	/// </summary>
	public class WorkflowTaskableOperators: System.Collections.ArrayList
	{
		/// <summary>
		/// ArrayList is untyped, so any object can be added and items must be cast back to
		/// WorkflowTaskableOperator when read.
		/// </summary>
		public WorkflowTaskableOperators() : base() { }
		

	}


}
