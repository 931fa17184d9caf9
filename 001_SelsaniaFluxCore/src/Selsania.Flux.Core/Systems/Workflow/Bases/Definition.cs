/*
 * Holds one workflow definition row and looks up its handler on demand.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>A workflow definition: a named set of processes belonging to one handler.</summary>
	public class Definition {
		private int _PK_ID = -1;
		private string _HandlerCodeID = "";
		private string _DefName = "";

		public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
		public string HandlerCodeID { get { return _HandlerCodeID; } set { _HandlerCodeID = value; } }
		public string DefName { get { return _DefName; } set { _DefName = value; } }
		/// <summary>
		/// Each read builds a Handlers object and searches the addin tree for HandlerCodeID. The
		/// result is not cached, and it is null when no handler has that ID.
		/// </summary>
		public Handler ParentHandler {
			get {
				Handlers h = new Handlers();
				return h.GetHandlerByID(HandlerCodeID);
			}
		}
		public Definition() {
		}
		/// <summary>
		/// NULL columns fall back to -1 and empty strings, the same values a new Definition starts
		/// with.
		/// </summary>
		public Definition(DataRow InitFromRow) {
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_HandlerCodeID = SQLUtility.DBNull(InitFromRow["HandlerCodeID"], "");
			_DefName = SQLUtility.DBNull(InitFromRow["DefName"], "");
		}
	}
}
