using System;
using Selsania.Flux.Core.Extensions;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>Looks up the handlers registered in the addin tree at /Flux/Workflow/Handlers/.</summary>
	public class Handlers {
		public Handlers() {
		}

		/// <summary>
		/// Returns null when the node is absent or no child has this exact, case-sensitive ID. The
		/// child items are rebuilt on every call.
		/// </summary>
		public Handler GetHandlerByID(string HandlerCodeID) {
			AddinTreeNode node = AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Workflow/Handlers/");
			if (node == null) return null;
			foreach (Handler h in node.BuildChildItems(this)) {
				if (h.ID == HandlerCodeID) return h;
			}
			return null;
		}
	}
}
