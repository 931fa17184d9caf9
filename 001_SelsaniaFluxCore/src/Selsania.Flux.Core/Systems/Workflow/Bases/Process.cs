/*
 * Holds one workflow process as settable fields. They are filled either by the setters after the
 * empty constructor or from a DataRow whose columns are read by name, where DBNull falls back to
 * -1, "", false or PROCESS_NORMAL.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.Workflow.Enums;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
	/// <summary>
	/// A process (step) of a workflow definition
	/// </summary>
	public class Process
	{
		private int _PK_ID = -1;
		private int _FK_DefinitionID = -1;
		private string _ProcessName = "";
		private WorkflowProcessType _ProcessType = WorkflowProcessType.PROCESS_NORMAL;
		private bool _DataCanView = false;
		private bool _DataCanEdit = false;
		private int _Rank = -1;

		public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
		public int FK_DefinitionID { get { return _FK_DefinitionID; } set { _FK_DefinitionID = value; } }
		public string ProcessName { get { return _ProcessName; } set { _ProcessName = value; } }
		public WorkflowProcessType ProcessType { get { return _ProcessType; } set { _ProcessType = value; } }
		public bool DataCanView { get { return _DataCanView; } set { _DataCanView = value; } }
		public bool DataCanEdit { get { return _DataCanEdit; } set { _DataCanEdit = value; } }
		public int Rank { get { return _Rank; } set { _Rank = value; } }

		public Definition ParentDefinition
		{
			// Creates a new Definitions and fetches the owning definition on every read, so a
			// change to FK_DefinitionID takes effect at once.
			get { return (new Definitions()).GetByID(this.FK_DefinitionID); }
		}

		public Process() { }
		public Process(DataRow InitFromRow)
		{
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_FK_DefinitionID = SQLUtility.DBNull(InitFromRow["FK_DefinitionID"], -1);
			_ProcessName = SQLUtility.DBNull(InitFromRow["ProcessName"], "");
			// The column is read as an int and cast; a stored number with no matching
			// WorkflowProcessType member is kept as that number, since enum casts are not checked.
			_ProcessType = (WorkflowProcessType)SQLUtility.DBNull(InitFromRow["ProcessType"], (int)WorkflowProcessType.PROCESS_NORMAL);
			_DataCanView = SQLUtility.DBNull(InitFromRow["DataCanView"], false);
			_DataCanEdit = SQLUtility.DBNull(InitFromRow["DataCanEdit"], false);
			_Rank = SQLUtility.DBNull(InitFromRow["Rank"], -1);
		}
	}
}
