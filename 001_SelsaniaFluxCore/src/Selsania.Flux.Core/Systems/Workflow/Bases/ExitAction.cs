/*
 * Holds one exit action row: the exit path it belongs to, its rank among that path's actions, the
 * handler method name and its property bag string.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	/// <summary>A handler method (with its property bag) run when an exit path is taken.</summary>
	public class ExitAction {
		private int _PK_ID = -1;
		private int _FK_ExitPathID = -1;
		/// <summary>
		/// PK_ID -1 marks an unsaved action. ExitActions.GetNextRank supplies the rank that places
		/// a new action after the existing ones.
		/// </summary>
		private int _Rank = -1;
		private string _Method = "";
		private string _PropertyBag = "";

		public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
		public int FK_ExitPathID { get { return _FK_ExitPathID; } set { _FK_ExitPathID = value; } }
		public int Rank { get { return _Rank; } set { _Rank = value; } }
		public string Method { get { return _Method; } set { _Method = value; } }
		public string PropertyBag { get { return _PropertyBag; } set { _PropertyBag = value; } }

		public ExitAction() {
		}
		/// <summary>
		/// NULL columns fall back to the same defaults the fields start with.
		/// </summary>
		public ExitAction(DataRow InitFromRow) {
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_FK_ExitPathID = SQLUtility.DBNull(InitFromRow["FK_ExitPathID"], -1);
			_Rank = SQLUtility.DBNull(InitFromRow["Rank"], -1);
			_Method = SQLUtility.DBNull(InitFromRow["Method"], "");
			_PropertyBag = SQLUtility.DBNull(InitFromRow["PropertyBag"], "");
		}
	}
}
