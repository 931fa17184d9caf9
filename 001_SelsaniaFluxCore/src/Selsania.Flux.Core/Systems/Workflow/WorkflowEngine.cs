#region "Namespaces"
using System; 
using System.Web; 
using System.Reflection;
using Selsania.Flux.Core.Systems.Workflow.Enums;
using Selsania.Flux.Core.Systems.Workflow.Info;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;
using Selsania.Flux.Core.Systems.Workflow.Attribs;
using Selsania.Flux.Core.Systems.Workflow.Bases;
#endregion

namespace Selsania.Flux.Core.Systems.Workflow
{
	/// <summary>
	/// Loads one handler by its code ID, then routes data items through processes, tasks and exit
	/// actions by calling handler methods found through reflection.
	/// </summary>
	public class WorkflowEngine
	{
		#region "Properties"
		/// <summary>
		/// MyHandler is the stored handler record; HandlerType and Handler are the type it names
		/// and the one instance this engine creates of it.
		/// </summary>
		private Handler			MyHandler			= null;
		private System.Type		HandlerType			= null;
		private IWorkflowHandler Handler			= null;
		#endregion

		#region "Constructor"
		/// <summary>
		/// Constructor for the Workflow engine.
		/// </summary>
		/// <param name="HandlerCodeID">The string HandlerCodeID of the handler that this engine will load.</param>
		public WorkflowEngine(string HandlerCodeID)
		{
			Handlers hbo = new Handlers();
			MyHandler = hbo.GetHandlerByID(HandlerCodeID);
			// Construction stops here, so no engine exists without a handler instance.
			if (MyHandler == null)
				throw new System.NullReferenceException("Construction of Workflow Engine failed - HandlerID (" + HandlerCodeID + ") couldn't be found");
			
			CreateHandler();

		}
		#endregion

		#region "member methods"

		private void CreateHandler()
		{
			// With throwOnError and ignoreCase set, a class name that cannot be resolved throws
			// instead of returning null, and its casing does not matter.
			HandlerType		= System.Type.GetType(MyHandler.Class, true, true);
			// The handler class needs a public parameterless constructor, or GetConstructor gives
			// null and this line throws. It must also implement IWorkflowHandler, or the cast
			// throws InvalidCastException.
			Handler			= (IWorkflowHandler)HandlerType.GetConstructor(Type.EmptyTypes).Invoke(null);
		}

		#region "for UI methods"
		/// <summary>
		/// Returns an object of type WorkflowUIMethodInfos, containing a list of
		/// public methods in the handler that can be invoked from the UI. 
		/// This is ie, GetAllLoans()
		/// </summary>
		/// <returns>Returns an object of type WorkflowUIMethodInfos</returns>
		public WorkflowUIMethodInfos GetWorkflowUIMethods()
		{
			WorkflowUIMethodInfos Methods = new WorkflowUIMethodInfos();
			// GetMethods returns public methods, inherited ones included; only those marked
			// WorkflowMethodUI are listed.
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				WorkflowMethodUI WM = (WorkflowMethodUI) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowMethodUI));
				if (WM != null)
				{
					WorkflowUIMethodInfo WFI = new WorkflowUIMethodInfo(TMI.Name, WM.FriendlyMethodName);
					Methods.Add(WFI);
				}
			}

			return Methods;

		}
		
		/// <summary>
		/// Returns an object of type WorkflowUIMethodInfo which contains a specific WorkflowUIMethodInfo
		/// </summary>
		/// <param name="Method">The name of the method to return information on</param>
		/// <returns>Returns an object of type WorkflowUIMethodInfo</returns>
		public WorkflowUIMethodInfo GetWorkflowUIMethodInfo(string Method)
		{
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				// Only the first public method with this exact, case-sensitive name decides the
				// result. If that overload lacks the attribute, null is returned even when a later
				// overload has it.
				if (TMI.Name == Method)
				{
					WorkflowMethodUI WM = (WorkflowMethodUI) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowMethodUI));
					if (WM != null)
					{
						return new WorkflowUIMethodInfo(TMI.Name, WM.FriendlyMethodName);
					}
					return null;
				}
			}
			return null;
		}

		#endregion

		#region "for taskable methods"
		/// <summary>
		/// Returns an object of type WorkflowTaskableMethodInfos, containing a list of
		/// public methods in the handler that can be used in a taskable process.
		/// This is ie, BeginLoanEntry() or ApproveLoan()
		/// </summary>
		/// <returns>Returns an object of type WorkflowTaskableMethodInfos</returns>
		public WorkflowTaskableMethodInfos GetWorkflowTaskableMethods()
		{
			WorkflowTaskableMethodInfos Methods = new WorkflowTaskableMethodInfos();
			// Same scan as GetWorkflowUIMethods, keyed on WorkflowTaskableMethod.
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				WorkflowTaskableMethod WM = (WorkflowTaskableMethod) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowTaskableMethod));
				if (WM != null)
				{
					WorkflowTaskableMethodInfo WFI = new WorkflowTaskableMethodInfo(TMI.Name, WM.FriendlyMethodName);
					Methods.Add(WFI);
				}
			}
			
			return Methods;
		
		}
		
		/// <summary>
		/// Returns an object of type WorkflowTaskableMethodInfo which contains a specific WorkflowTaskableMethodInfo
		/// </summary>
		/// <param name="Method">The name of the method to return information on</param>
		/// <returns>Returns an object of type WorkflowTaskableMethodInfo</returns>
		public WorkflowTaskableMethodInfo GetWorkflowTaskableMethodInfo(string Method)
		{
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				// Same first-match rule as GetWorkflowUIMethodInfo.
				if (TMI.Name == Method)
				{
					WorkflowTaskableMethod WM = (WorkflowTaskableMethod) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowTaskableMethod));
					if (WM != null)
					{
						return new WorkflowTaskableMethodInfo(TMI.Name, WM.FriendlyMethodName);
					}
					return null;
				}
			}
			return null;
		}
		#endregion

		#region "for any methods"
		/// <summary>
		/// Returns an object of type WorkflowMethodInfos, containing a list of
		/// public methods in the handler
		/// This is ie, BeginLoanEntry() or ApproveLoan()
		/// </summary>
		/// <returns>Returns an object of type WorkflowMethodInfos</returns>
		public WorkflowMethodInfos GetWorkflowMethods()
		{
			WorkflowMethodInfos Methods = new WorkflowMethodInfos();
			// Same scan, keyed on WorkflowMethod, and the configuration class name is carried
			// along.
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				WorkflowMethod WM = (WorkflowMethod) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowMethod));
				if (WM != null)
				{
					WorkflowMethodInfo WFI = new WorkflowMethodInfo(TMI.Name, WM.FriendlyMethodName, WM.ConfigurationClassName);
					Methods.Add(WFI);
				}
			}
			
			return Methods;
		
		}

		/// <summary>
		/// Returns an object of type WorkflowMethodInfo which contains a specific WorkflowMethodInfo
		/// </summary>
		/// <param name="Method">The name of the method to return information on</param>
		/// <returns>Returns an object of type WorkflowMethodInfo</returns>
		public WorkflowMethodInfo GetWorkflowMethodInfo(string Method)
		{
			MethodInfo[] MI = HandlerType.GetMethods();
			foreach(MethodInfo TMI in MI)
			{
				// Same first-match rule as GetWorkflowUIMethodInfo.
				if (TMI.Name == Method)
				{
					WorkflowMethod WM = (WorkflowMethod) System.Attribute.GetCustomAttribute(TMI, typeof(WorkflowMethod));
					if (WM != null)
					{				
						return new WorkflowMethodInfo(TMI.Name, WM.FriendlyMethodName, WM.ConfigurationClassName);
					}
					return null;
				}
			}
			return null;
		}

		#endregion

		#region "Helpers..!"

		/// <summary>
		/// A convenience method for the UI - will tell an interface if a workflow definition can be edited
		/// </summary>
		/// <param name="DefinitionID">The DefinitionID for the definition</param>
		/// <returns>Returns a boolean</returns>
		public bool CanBeEdited(int DefinitionID) { return Handler.CanBeEdited(DefinitionID); }

		/// <summary>
		/// A convenience method for the UI - will tell an interface if a workflow definition can be deleted
		/// </summary>
		/// <param name="DefinitionID">The DefinitionID for the definition</param>
		/// <returns>Returns a boolean</returns>
		public bool CanBeDeleted(int DefinitionID) { return Handler.CanBeDeleted(DefinitionID); }

		/// <summary>
		/// A convenience method for the UI - will return a class containing a collection of taskable operators
		/// </summary>
		/// <returns>An object of WorkflowTaskableOperators</returns>
		public WorkflowTaskableOperators GetTaskableOperators() { return Handler.GetTaskableOperators(); }

		/// <summary>
		/// A convenience method for the UI - will return a class containing a collection of taskable groups
		/// </summary>
		/// <returns>An object of WorkflowTaskableGroups</returns>
		public WorkflowTaskableGroups GetTaskableGroups() { return Handler.GetTaskableGroups(); }

		/// <summary>
		/// A convenience method for the UI - will return a specific group item for the given ID
		/// </summary>
		/// <returns>An object of WorkflowTaskableGroup</returns>
		public WorkflowTaskableGroup GetTaskableGroup(int GroupID) { return Handler.GetTaskableGroup(GroupID); }

		/// <summary>
		/// A convenience method for the UI - will return a specific operator item for the given ID
		/// </summary>
		/// <returns>An object of WorkflowTaskableOperator</returns>
		public WorkflowTaskableOperator GetTaskableOperator(int OperatorID) { return Handler.GetTaskableOperator(OperatorID); }

		/// <summary>
		/// A convenience method for the UI - will ask the handler to do anything it needs in advance of deleting a specific workflow definition
		/// </summary>
		/// <param name="DefinitionID"></param>
		public void OnDeleteDefinition( int DefinitionID )
		{
			Handler.OnDeleteWorkflowDefinition( DefinitionID );
		}

		/// <summary>
		/// Used to return the text required substituting in a dictionary key
		/// </summary>
		/// <param name="Key">The key name to retrieve the text for</param>
		/// <param name="DataID">The data ID of the object that the data dictionary should recover the data for. This will vary in meaning depending on the handler</param>
		/// <returns>A string equal to the dictionary key translated into the appropriate text for the DataID provided</returns>
		public string DataDictionaryItem(string Key, int DataID)
		{
			return Handler.DataDictionaryItem(Key, DataID);
		}

		/// <summary>
		/// Used to return the dictionary keys and friendly names for this handler
		/// </summary>
		/// <returns>An object of type WorkflowDataDictionaryDescriptor</returns>
		public WorkflowDataDictionaryDescriptor GetDataDictionary()
		{
			return Handler.GetDataDictionary();
		}

		/// <summary>
		/// A configuration object required to configure a workflow method
		/// </summary>
		/// <param name="Method"></param>
		/// <returns></returns>
		public IWorkflowHandlerMethodConfig GetConfigObjectForMethod(string Method)
		{
			// Every failed step returns null rather than throwing: an unknown method, no config,
			// an empty class name, an unresolved type, or a type not implementing
			// IWorkflowHandlerMethodConfig.
			WorkflowMethodInfo WFI = GetWorkflowMethodInfo(Method);
			if (WFI == null) return null;
			if (WFI.HasConfig != true) return null;
			if (WFI.ConfigClass == "") return null;
			// Without throwOnError, an unknown name gives null. A type outside this assembly and
			// mscorlib needs an assembly-qualified name.
			System.Type CFG = System.Type.GetType(WFI.ConfigClass);
			if (CFG == null) return null;
			// A config type without a public parameterless constructor makes GetConstructor return
			// null, and this line then throws.
			object ConfigObject = CFG.GetConstructor(System.Type.EmptyTypes).Invoke(null);
			if (ConfigObject == null) return null;
			if ((ConfigObject is IWorkflowHandlerMethodConfig) != true)
			{
				return null;
			}
			return (IWorkflowHandlerMethodConfig)ConfigObject;

		}


		#endregion


		#region "Workflow Process..."
		/// <summary>
		/// This method will clear all processing (tasks) pending for a specific data item. 
		/// <strong>USE WITH CARE!</strong> If this method is invoked without any intention to actually invoke new 
		/// processes (say by calling InvokeProcess()) it will leave the data item without a 
		/// workflow, potentially meaning the data item is lost in the workflow system. This method will
		/// not destroy any Workflow Trail information - that is, historical process record data, but will destroy
		/// any active tasks for the given data item!
		/// </summary>
		/// <param name="DataID">The data ID relating to the data that the handler uses. This ID is used to 
		/// trace the steps a specific data item has followed through the system and to know where any existing 
		/// or future action items must be sent to. An example would be the LoanApplicationID in the loan
		/// application handler, or a company ID in the company handler</param>
		public void ClearProcessingFor(int DataID)
		{
			Tasks MyTasks = new Tasks();
			// The delete is scoped by this handler's ID plus the data ID.
			MyTasks.DeleteByHandlerAndDataID(MyHandler.ID, DataID);
		}

		/// <summary>
		/// Call this method to begin the process of routing some data through the workflow system.
		/// This method assumes you've called it for the first time in the life of the data. To continue
		/// routing the data through workflow you will need to repeatedly call the InvokeProcess() method
		/// </summary>
		/// <param name="WorkflowDefinitionID">An integer ID of the WorkflowDefinition to be used in routing the data item</param>
		/// <param name="DataID">The data ID relating to the data that the handler uses. This ID is used to 
		/// trace the steps a specific data item has followed through the system and to know where any existing 
		/// or future action items must be sent to. An example would be the LoanApplicationID in the loan
		/// application handler, or a company ID in the company handler</param>
		public void BeginProcessing(int WorkflowDefinitionID, int DataID, string DataName)
		{
			Processes MyProcesses		= new Processes();
			Process FirstProcess		= MyProcesses.GetStartProcessForDefinitionID(WorkflowDefinitionID);
			if (FirstProcess == null) return;					// nothing to do - the definition we're using doesn't have a start process...
			InvokeProcess(FirstProcess.PK_ID, DataID, DataName);			// we now have the first process, let's invoke it...
		}

		/// <summary>
		/// Call this method to continue routing some data through the workflow system.
		/// This method will work through any outstanding system based tasks, or any processes that
		/// are routed as a result of taskable actions that may have been approved (or not) by
		/// interactive users via human interfaces prompted for by workflow tasks.
		/// </summary>
		/// <param name="ProcessID">An integer ID of the workflow process invoked prior to this method begin called</param>
		/// <param name="DataID">The data ID relating to the data that the handler uses. This ID is used to 
		/// trace the steps a specific data item has followed through the system and to know where any existing 
		/// or future action items must be sent to. An example would be the LoanApplicationID in the loan
		/// application handler, or a company ID in the company handler</param>
		public void InvokeProcess(int ProcessID, int DataID, string DataName)
		{
			Processes MyProcesses		= new Processes();
			Process CurProcess			= MyProcesses.GetProcessByID(ProcessID);
			if (CurProcess == null) return;						/// the process required by ProcessID couldn't be loaded - nothing can be routed

			/// if this process is a type WAIT process, we check to see if there
			/// are any outstanding tasks for this process (based on data id) and if so abort
			/// processing - data is frozen waiting for interaction. In that case, simply return        
			if (CurProcess.ProcessType == WorkflowProcessType.PROCESS_WAIT)
			{
				Tasks MyTasks				= new Tasks();
				// An empty result lets a WAIT process run like a normal one.
				if (MyTasks.GetNonSystemTasksFor(MyHandler.ID, DataID).Length > 0)
					return;
			}

			/// per the above, we didn't return early so data can continue processing through this process...
			/// start by wiping any pending tasks by data id and handler id
			ClearProcessingFor(DataID);

			/// we now need to work out what taskings there are for this process (from the taskings table)
			/// we iterate each tasking...
			Taskings MyTaskings			= new Taskings();
			// Tasks are created only after ClearProcessingFor above. In the other order, the new
			// tasks would be deleted with the old ones.
			Tasking[] Taskings			= MyTaskings.GetTaskingsByProcessID(ProcessID);
			foreach(Tasking TS in Taskings)
			{
				/// if this is a system task, it needs to be created based on the systemexitat field
				if (TS.SystemTask)
				{
					// System tasks get no operator or group, and continue skips the user routing
					// below for them.
					CreateSystemTasksFrom(TS, CurProcess, DataID, DataName);
					continue;
				}

				/// Its a taskable event - we'll need to either generate tasks either from the hardcoded operator IDs and Group IDs, or from calling
				/// the User Route and Group Route methods in the handler if they're provided
				/// Start by scanning the hardcoded Operator IDs...
				if (TS.CSV_OperatorID != "")
				{
					// Example: "3, x,,7" yields tasks for 3 and 7. int.Parse accepts surrounding
					// spaces, while bad or empty entries become -1 and are skipped.
					string[] TargetOperators	= TS.CSV_OperatorID.Split(',');
					foreach(string CurOperator in TargetOperators)
					{
						// -1 is the no-ID marker, so a literal "-1" entry is skipped too.
						int OperatorID = -1;
						try
						{
							OperatorID = int.Parse(CurOperator);
						}
						catch
						{
							OperatorID = -1;
						}
						if (OperatorID != -1)
							CreateOperatorTaskFrom(TS, OperatorID, CurProcess, DataID, DataName);
					}
				}

				/// DO the same for group id
				if (TS.CSV_GroupID != "")
				{
					// Same parsing and -1 rule as the operator list.
					string[] TargetGroups		= TS.CSV_GroupID.Split(',');
					foreach(string CurGroup in TargetGroups)
					{
						int GroupID = -1;
						try
						{
							GroupID = int.Parse(CurGroup);
						}
						catch
						{
							GroupID = -1;
						}
						if (GroupID != -1)
							CreateGroupTaskFrom(TS, GroupID, CurProcess, DataID, DataName);
					}
				}

				/// now we need to determine if there is a user method..
				/// call the REQUEST_GROUPS and REQUEST_USERS methods on the handler
				if (TS.GetUserMethod != "")
				{
					// The same user method is called twice, once per request type. Both calls run
					// before any task from this method is saved. A handler exception arrives
					// wrapped in TargetInvocationException and ends InvokeProcess, leaving tasks
					// saved for earlier taskings and CSV IDs.
					int[] GroupIDs	= InvokeUserMethod(UserCallbackType.REQUEST_GROUPS, TS.GetUserMethod, ProcessID, DataID, DataName);
					int[] OperatorIDs	= InvokeUserMethod(UserCallbackType.REQUEST_USERS, TS.GetUserMethod, ProcessID, DataID, DataName);

					// A null or non-int[] result from InvokeUserMethod means no tasks from that
					// call.
					if (GroupIDs != null && GroupIDs.Length > 0)
					{
						// IDs from the handler are used as given, with no -1 filter and no removal
						// of duplicates. A group named both here and in CSV_GroupID gets
						// CreateGroupTaskFrom called once for each.
						foreach(int GroupID in GroupIDs)
						{
							CreateGroupTaskFrom(TS, GroupID, CurProcess, DataID, DataName);
						}
					}
					
					if (OperatorIDs != null && OperatorIDs.Length > 0)
					{
						foreach(int OperatorID in OperatorIDs)
						{
							CreateOperatorTaskFrom(TS, OperatorID, CurProcess, DataID, DataName);
						}
					}
				}
			}

			/// now that we've setup anything for this process, we need to run through the start methods
			/// for this task
			ProcessStarts MyStarts		= new ProcessStarts();
			// Start methods run only after every tasking of this process has been turned into
			// saved tasks. They receive this engine as their first argument.
			ProcessStart[] Starts		= MyStarts.GetAllProcessStartForProcessID(ProcessID);
			foreach(ProcessStart TStart in Starts)
			{
				// Each start gets its own property bag, and Invoke skips an unknown method name
				// silently.
				Invoke(TStart.Method, ProcessID, DataID, DataName, TStart.PropertyBag);
			}
		}

		
		/// <summary>
		/// Call this method when a Task VM has been returned, and you need to figure out what to do 
		/// with a particular exit. Typically, this method will be called from the UI itself since the 
		/// UI knows what the user has selected in the tasks.
		/// </summary>
		/// <param name="TaskID">The ID of the task to process the exit out of</param>
		/// <param name="ExitPathID">The ID of the exit to action</param>
		public void ProcessExitAction( int TaskID, int ExitPathID )
		{
			Tasks MyTasks				= new Tasks();
			Task MyTask					= MyTasks.GetTasksByID(TaskID);
			// An unknown task ID does nothing, and no exit action runs.
			if (MyTask == null) return;
			// This removes every task of the same tasking and data item before any exit action
			// runs, e.g. the copies sent to other operators or groups.
			MyTasks.DeleteByTaskingAndDataID(MyTask.FK_TaskingID, MyTask.FK_DataID);

			ExitActions MyActions		= new ExitActions();
			ExitAction[] Actions		= MyActions.GetExitActionsForExitPathID(ExitPathID);
			foreach(ExitAction TACT in Actions)
			{
				// Exit actions run with the task's process ID and its stored DataItemText as the
				// data name.
				Invoke(TACT.Method, MyTask.FK_ProcessID, MyTask.FK_DataID, MyTask.DataItemText, TACT.PropertyBag);
			}
		
		}

		/// <summary>
		/// This method invokes a specific method on the handler
		/// </summary>
		/// <param name="MethodName">The name of a method on the handler</param>
		/// <param name="ProcessID">The ID of the process relating to the method being invoked</param>
		/// <param name="DataID">The data ID being routed through the workflow system</param>
		/// <param name="DataName">The name of the data being routed</param>
		/// <param name="PropertyBag">The propertybag data relating to the specific method's execution requirements</param>
		private void Invoke(string MethodName, int ProcessID, int DataID, string DataName, string PropertyBag)
		{
			// use reflection to find the method in question, invoking it on the handler with the propertybag
			try
			{
				// GetMethod throws AmbiguousMatchException when the name is overloaded, and the
				// catch passes it on.
				System.Reflection.MethodInfo Met = HandlerType.GetMethod(MethodName);
				// An unknown method name is ignored without error.
				if (Met == null) return;

				// Handler methods must take (WorkflowEngine, int processID, int dataID, string
				// dataName, string propertyBag) in this order. A wrong count throws
				// TargetParameterCountException, and wrong types throw ArgumentException.
				object[] Prm = new object[]{this, ProcessID, DataID, DataName, PropertyBag};
				Met.Invoke(Handler, Prm);
				
			}
			catch(Exception X)
			{
				throw X;
			}
		}

		/// <summary>
		/// This method invokes a specific method on the handler with the intention of determining
		/// the list of operator groups or operators that are permitted to receive tasks for this routing. This
		/// method is exclusively invoked when a process defines a UserRoute method and that's all
		/// it must be called from.
		/// </summary>
		/// <param name="RequestType">An enum defining if we're requesting Groups or Users</param>
		/// <param name="GetUserMethod">The name of the usermethod to be invoked</param>
		/// <param name="ProcessID">The ID of the process relating to the method being invoked</param>
		/// <param name="DataID">The data ID being routed through the workflow system</param>
		/// <param name="DataName">The name of the data being routed</param>
		/// <returns>A array of ints, containing groups and users</returns>
		public int[] InvokeUserMethod(UserCallbackType RequestType, string GetUserMethod, int ProcessID, int DataID, string DataName)
		{
			// use reflection to find the method in question, invoking it on the handler with the request type
			try
			{
				System.Reflection.MethodInfo Met = HandlerType.GetMethod(GetUserMethod);
				// An unknown user method yields null, which the caller treats as no IDs.
				if (Met == null) return null;

				// User methods take (WorkflowEngine, UserCallbackType, int processID, int dataID,
				// string dataName). Any return other than int[] is treated as no IDs.
				object[] Prm = new object[]{this, RequestType, ProcessID, DataID, DataName};
				object Result		= Met.Invoke(Handler, Prm);
				if (Result == null) return null;
				if ((Result is int[]) != true) return null;
				return (int[])Result;
			}
			catch
			{
				throw;	// the handler's routing error reaches the caller
			}
		}

		/// <summary>
		/// This method will return a string name for a UI that relates to a specific exit action. 
		/// </summary>
		/// <param name="UIMethod">The method name to invoke against the handler to recover the UI name. 
		/// This is typically stored in the WorkflowExitPaths.GetUIMethod field</param>
		/// <param name="TaskID">Int - the ID of the task this exit relates to</param>
		/// <param name="ExitPathID">Int - the ID of the exit path that the GetUIMethod relates to
		/// typically used to ensure that the UI method knows what it should be returning
		/// </param>
		/// <returns></returns>
		public string GetExitUI(string UIMethod, int TaskID, int ExitPathID)
		{
			try
			{
				System.Reflection.MethodInfo Met = HandlerType.GetMethod(UIMethod);
				if (Met == null) return "";

				// UI methods take (WorkflowEngine, int taskID, int exitPathID) and should return a
				// string.
				object[] Prm	= new object[]{this, TaskID, ExitPathID};
				object Result		= Met.Invoke(Handler, Prm);
				if (Result == null) return "";
				if ((Result is string) != true) return "";
				return (string)Result;
			}
			catch
			{
				// Every failure, handler exceptions included, yields an empty string. Invoke and
				// InvokeUserMethod instead let exceptions through.
				return "";
			}
		}


		/// <summary>
		/// This method will call the handler which routes back an edit url
		/// </summary>
		/// <param name="Task">An instantiated Task object - this Task object is routed to the handler via getedituri</param>
		/// <returns>An URI for the edit url</returns>
		public string GetEditURL(Task Task)
		{
			return Handler.GetEditURL(Task);
		}

		/// <summary>
		/// This method will call the handler which routes back an view url
		/// </summary>
		/// <param name="Task">An instantiated Task object - this Task object is routed to the handler via getvieweuri</param>
		/// <returns>An URI for the view url</returns>
		public string GetViewURL(Task Task)
		{
			return Handler.GetViewURL(Task);

		}

		#region "Task Creation Methods"

		private void CreateGroupTaskFrom(Tasking Tasking, int GroupID, Process Process, int DataID, string DataName)
		{
			Task TSK			= new Task();
			// The handler code ID comes from the process's parent definition, not from this
			// engine, so ParentDefinition must be loaded.
			TSK.HandlerCodeID	= Process.ParentDefinition.HandlerCodeID;
			TSK.FK_DefinitionID	= Process.ParentDefinition.PK_ID;
			TSK.FK_ProcessID	= Process.PK_ID;
			TSK.FK_TaskingID	= Tasking.PK_ID;
			TSK.TaskCaption		= Tasking.TaskCaption;
			TSK.DataItemText	= DataName;
			TSK.FK_DataID		= DataID;
			TSK.FK_ForOperatorGroupID	= GroupID;
			// -1 is the no-operator marker; operator tasks mirror this with a group ID of -1.
			TSK.FK_ForOperatorID		= -1;
			// Start and due times are offsets from creation, e.g. ActivateTaskAt 2 with unit DAY,
			// created Monday 09:00, gives a start of Wednesday 09:00.
			TSK.StartDT			= GetNowPlusTimescale(Tasking.ActivateTaskAt, Tasking.ActivateTaskAtUnit);
			TSK.DueDT			= GetNowPlusTimescale(Tasking.DeadlineTaskAt, Tasking.DeadlineTaskAtUnit);
			TSK.ForSystem		= false;
			TSK.ForSystemExecDT	= DateTime.Now;

			Tasks MyTasks		= new Tasks();
			MyTasks.Save(TSK);
		}

		private void CreateOperatorTaskFrom(Tasking Tasking, int OperatorID, Process Process, int DataID, string DataName)
		{
			Task TSK			= new Task();
			TSK.HandlerCodeID	= Process.ParentDefinition.HandlerCodeID;
			TSK.FK_DefinitionID	= Process.ParentDefinition.PK_ID;
			TSK.FK_ProcessID	= Process.PK_ID;
			TSK.FK_TaskingID	= Tasking.PK_ID;
			TSK.TaskCaption		= Tasking.TaskCaption;
			TSK.DataItemText	= DataName;
			TSK.FK_DataID		= DataID;
			TSK.FK_ForOperatorGroupID	= -1;
			TSK.FK_ForOperatorID		= OperatorID;
			TSK.StartDT			= GetNowPlusTimescale(Tasking.ActivateTaskAt, Tasking.ActivateTaskAtUnit);
			TSK.DueDT			= GetNowPlusTimescale(Tasking.DeadlineTaskAt, Tasking.DeadlineTaskAtUnit);
			TSK.ForSystem		= false;
			TSK.ForSystemExecDT	= DateTime.Now;

			Tasks MyTasks		= new Tasks();
			MyTasks.Save(TSK);
		}
		
		/// <summary>
		/// A system task is active and due at once; its delay lives in ForSystemExecDT. For
		/// example, SystemExitAt 30 with unit MINUTE gives now plus 30 minutes.
		/// </summary>
		private void CreateSystemTasksFrom(Tasking Tasking, Process Process, int DataID, string DataName)
		{
			Task TSK			= new Task();
			TSK.HandlerCodeID	= Process.ParentDefinition.HandlerCodeID;
			TSK.FK_DefinitionID	= Process.ParentDefinition.PK_ID;
			TSK.FK_ProcessID	= Process.PK_ID;
			TSK.FK_TaskingID	= Tasking.PK_ID;
			TSK.TaskCaption		= Tasking.TaskCaption;
			TSK.DataItemText	= DataName;
			TSK.FK_DataID		= DataID;
			TSK.FK_ForOperatorGroupID	= -1;
			TSK.FK_ForOperatorID		= -1;
			TSK.StartDT			= DateTime.Now;
			TSK.DueDT			= DateTime.Now;
			TSK.ForSystem		= true;
			TSK.ForSystemExecDT	= GetNowPlusTimescale(Tasking.SystemExitAt, Tasking.SystemExitAtUnit);

			Tasks MyTasks		= new Tasks();
			MyTasks.Save(TSK);
		}

		#endregion

		/// <summary>
		/// Method to help work out the date and time a given number of measured units from now
		/// </summary>
		/// <param name="NumberOfUnits"></param>
		/// <param name="Units"></param>
		/// <returns></returns>
		public DateTime GetNowPlusTimescale(int NumberOfUnits, WorkflowTimescale Units)
		{
			// Zero always means now whatever the unit, and negative counts give a time in the
			// past. This is local time, and each call reads the clock separately.
			if (NumberOfUnits == 0) return DateTime.Now;
			switch(Units)
			{
				case WorkflowTimescale.YEAR:
					// A result past year 9999 throws ArgumentOutOfRangeException, as do the other
					// Add calls.
					return DateTime.Now.AddYears(NumberOfUnits);
				case WorkflowTimescale.MONTH:
					// AddMonths clamps to the month's end: 31 January plus 1 month gives 28 or 29
					// February.
					return DateTime.Now.AddMonths(NumberOfUnits);
				case WorkflowTimescale.DAY:
					return DateTime.Now.AddDays(NumberOfUnits);
				case WorkflowTimescale.HOUR:
					return DateTime.Now.AddHours(NumberOfUnits);
				case WorkflowTimescale.MINUTE:
					return DateTime.Now.AddMinutes(NumberOfUnits);
			}
			// An undefined unit value falls back to now.
			return DateTime.Now;
		}

		#endregion


		/// <summary>
		/// Call this method to examine an input for a block of text that has used the data dictionary. 
		/// Each occurrence of [/KEYNAME/] for a key in the handler's data dictionary is replaced
		/// with the dictionary text for the given data item.
		/// </summary>
		/// <param name="FieldContent">The content you'd like parsed</param>
		/// <param name="DataID">The ID relating to the data</param>
		/// <returns></returns>
		public string ProcessDictionaryField(string FieldContent, int DataID)
		{
			string ProcessingText	= FieldContent;
			// The handler is called once per dictionary key, whether or not the key occurs in the
			// text. With an empty dictionary the input comes back unchanged, even a null.
			foreach(WorkflowDataDictionary WDD in GetDataDictionary())
			{
				string DictItem			= DataDictionaryItem(WDD.KeyName, DataID);
				// Keys match case-sensitively and are replaced in dictionary order. Replacement
				// text holding a later key's marker is expanded again. A null item removes the
				// marker, and null FieldContent throws here.
				ProcessingText			= ProcessingText.Replace("[/" + WDD.KeyName + "/]", DictItem);
			}
			return ProcessingText;
		}
		#endregion
	}
}
