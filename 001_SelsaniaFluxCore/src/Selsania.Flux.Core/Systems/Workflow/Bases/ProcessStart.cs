/*
 * Holds one process-start row: its keys, rank, method name and a property-bag string, filled from
 * a DataRow or set by hand. Each value defaults to -1 or an empty string when it is unset or when
 * its column holds a database null.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core;

namespace Selsania.Flux.Core.Systems.Workflow.Bases {
	public class ProcessStart {
		private int _PK_ID = -1;
		private int _FK_ProcessID = -1;
		private int _Rank = -1;
		private string _Method = "";
		private string _PropertyBag = "";

		public int PK_ID {get{return _PK_ID;} set { _PK_ID = value;} }
		public int FK_ProcessID { get { return _FK_ProcessID; } set { _FK_ProcessID = value; } }
		public int Rank { get { return _Rank; } set { _Rank = value; } }
		public string Method {
			get { return _Method; }
			set { _Method = value; }
		}
		public string PropertyBag {
			get { return _PropertyBag; }
			set { _PropertyBag = value; }
		}
		public Process ParentProcess {
			get {
				// Every read creates a new Processes manager and queries by FK_ProcessID; nothing
				// is cached.
				Processes p = new Processes();
				return p.GetProcessByID(FK_ProcessID);
			}
		}
		public ProcessStart() {
		}
		public ProcessStart(System.Data.DataRow InitFromRow) {
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_FK_ProcessID = SQLUtility.DBNull(InitFromRow["FK_ProcessID"], -1);
			_Rank = SQLUtility.DBNull(InitFromRow["Rank"],-1);
			_Method = SQLUtility.DBNull(InitFromRow["Method"], "");
			_PropertyBag = SQLUtility.DBNull(InitFromRow["PropertyBag"], "");
		}

	}
}
