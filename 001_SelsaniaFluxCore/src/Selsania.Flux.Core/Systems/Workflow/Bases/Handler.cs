using System;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>A workflow handler registered by a WorkflowHandler codon: its ID, name and handler class.</summary>
	public class Handler {
		/// <summary>
		/// ID is compared with Definition.HandlerCodeID by Handlers.GetHandlerByID.
		/// </summary>
		private string _ID = "";
		private string _Name = "";
		private string _Class = "";

		public string ID { get { return _ID; } set { _ID = value; } }
		public string Name { get { return _Name; } set { _Name = value; } }
		public string Class { get { return _Class; } set { _Class = value; } }

		public Handler() {
		}
	}
}
