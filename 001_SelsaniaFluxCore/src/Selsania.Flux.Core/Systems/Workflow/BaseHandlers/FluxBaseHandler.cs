/*
 * Gives workflow handlers default behaviour. A definition can be edited or deleted only while
 * TasksExistForDefinition reports no tasks for it. Taskable operators and groups come from the
 * administration users and groups, and the data dictionary and URLs are empty. It also provides
 * three methods marked with WorkflowMethod, each reading its settings from a PropertyBag string.
 * Two send an email after the engine fills dictionary fields, and one invokes another process.
 */
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Services.MailHandlers;
using Selsania.Flux.Core.Services.XML;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Core.Systems.Workflow.Attribs;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow.Info;
using Selsania.Flux.Core.Systems.Workflow.Interfaces;

namespace Selsania.Flux.Core.Systems.Workflow.BaseHandlers {
	/// <summary>
	/// Base class of every workflow handler: default answers plus the workflow methods every handler offers
	/// </summary>
	public abstract class FluxBaseHandler : IWorkflowHandler {
		/// <summary>
		/// Editing is refused as soon as tasks exist for the definition. A subclass that overrides
		/// this also decides when definitions are locked.
		/// </summary>
		public virtual bool CanBeEdited(int DefinitionID) {
			Tasks t = new Tasks();
			return !t.TasksExistForDefinition(DefinitionID);
		}

		public virtual bool CanBeDeleted(int DefinitionID) {
			Tasks t = new Tasks();
			return !t.TasksExistForDefinition(DefinitionID);
		}

		/// <summary>
		/// Removes the definition's tasks through Tasks.DeleteByDefinitionID. An override that does
		/// not call base leaves them in place.
		/// </summary>
		public virtual void OnDeleteWorkflowDefinition(int DefinitionID) {
			Tasks t = new Tasks();
			t.DeleteByDefinitionID(DefinitionID);
		}

		/// <summary>
		/// Builds one operator per administration user returned by GetAllUsers, in that order.
		/// </summary>
		public virtual WorkflowTaskableOperators GetTaskableOperators() {
			WorkflowTaskableOperators ops = new WorkflowTaskableOperators();
			AdministrationUsers man = new AdministrationUsers();
			foreach (AdministrationUser user in man.GetAllUsers())
				ops.Add(ToTaskableOperator(user));
			return ops;
		}

		public virtual WorkflowTaskableOperator GetTaskableOperator(int OperatorID) {
			AdministrationUsers man = new AdministrationUsers();
			AdministrationUser user = man.GetUserByID(OperatorID);
			// When GetUserByID finds no user, null is returned instead of an operator.
			if (user == null) return null;
			return ToTaskableOperator(user);
		}

		public virtual WorkflowTaskableGroups GetTaskableGroups() {
			WorkflowTaskableGroups grps = new WorkflowTaskableGroups();
			AdministrationGroups man = new AdministrationGroups();
			foreach (AdministrationGroup group in man.GetAllGroups())
				grps.Add(ToTaskableGroup(group));
			return grps;
		}

		public virtual WorkflowTaskableGroup GetTaskableGroup(int GroupID) {
			AdministrationGroups man = new AdministrationGroups();
			AdministrationGroup group = man.GetGroupByID(GroupID);
			if (group == null) return null;
			return ToTaskableGroup(group);
		}

		/// <summary>
		/// The default returns an empty string for every key and data ID.
		/// </summary>
		public virtual string DataDictionaryItem(string Key, int DataID) {
			return "";
		}

		public virtual WorkflowDataDictionaryDescriptor GetDataDictionary() {
			return new WorkflowDataDictionaryDescriptor();
		}

		public virtual string GetEditURL(Task task) {
			return "";
		}

		public virtual string GetViewURL(Task task) {
			return "";
		}

		/// <summary>
		/// The two email methods differ only in the configuration class named in their attribute,
		/// and both send through SendEmailFrom. That second argument is an assembly-qualified type
		/// name, so it must match the class's full name and assembly.
		/// </summary>
		[WorkflowMethod("Send an email", "Selsania.Flux.Core.Systems.Workflow.BaseHandlers.SimpleSendAnEmailConfig, Selsania.Flux.Core")]
		public void SendSimpleEmail(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag) {
			SendEmailFrom(Engine, DataID, PropertyBag);
		}

		[WorkflowMethod("Send an email (form)", "Selsania.Flux.Core.Systems.Workflow.BaseHandlers.SendAnEmailConfig, Selsania.Flux.Core")]
		public void SendEmail(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag) {
			SendEmailFrom(Engine, DataID, PropertyBag);
		}

		[WorkflowMethod("Go to another process", "Selsania.Flux.Core.Systems.Workflow.BaseHandlers.GotoProcessConfig, Selsania.Flux.Core")]
		public void GotoProcess(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag) {
			PropertyBag pb = new PropertyBag(PropertyBag);
			int GotoProcessID;
			// A missing or non-numeric GotoProcessID (Get defaults to "") makes TryParse fail, and
			// nothing is invoked. For example, "12" invokes process 12 with the same data ID and
			// name.
			if (int.TryParse(pb.Get("GotoProcessID", ""), out GotoProcessID))
				Engine.InvokeProcess(GotoProcessID, DataID, DataName);
		}

		// Sends the ToEmail/SubjectLine/Body of the property bag, with data dictionary fields replaced, from the system address
		private void SendEmailFrom(WorkflowEngine Engine, int DataID, string PropertyBag) {
			PropertyBag pb = new PropertyBag(PropertyBag);
			StandardMailMessage mm = new StandardMailMessage();
			mm.From = FluxConfig.SystemEmail;
			// Recipient, subject and body each pass through ProcessDictionaryField with the data
			// ID, so fields in the configured text are filled from the item's data.
			mm.To = Engine.ProcessDictionaryField(pb.Get("ToEmail", ""), DataID);
			mm.Subject = Engine.ProcessDictionaryField(pb.Get("SubjectLine", ""), DataID);
			mm.Body = Engine.ProcessDictionaryField(pb.Get("Body", ""), DataID);

			IMailHandler mailer;
			// An empty MailUsername selects SimpleMail; any other value selects
			// LegacySmtpAuthMail.
			if (FluxConfig.MailUsername == "")
				mailer = new SimpleMail();
			else
				mailer = new LegacySmtpAuthMail();
			mailer.SendMail(mm);
		}

		/// <summary>
		/// Copies only the ID, real name and email address into the operator.
		/// </summary>
		private static WorkflowTaskableOperator ToTaskableOperator(AdministrationUser user) {
			WorkflowTaskableOperator o = new WorkflowTaskableOperator();
			o.OperatorID = user.PK_ID;
			o.OperatorName = user.RealName;
			o.Email = user.EMailAddress;
			return o;
		}

		private static WorkflowTaskableGroup ToTaskableGroup(AdministrationGroup group) {
			WorkflowTaskableGroup g = new WorkflowTaskableGroup();
			g.GroupID = group.PK_ID;
			g.GroupName = group.GroupName;
			return g;
		}
	}
}
