/*
 * Holds one add-in record, optionally filled from a DataRow whose PK_ID, GUID, AddinName and
 * VersionString columns must all exist.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Addins
{
	public class KnownAddin
	{

		private int _PK_ID = -1;
		public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }

		private string _dbGUID = "";
		/// <summary>
		/// The GUID is kept as a string: empty reads as Guid.Empty, and a stored string that is not
		/// a valid GUID makes the getter throw FormatException.
		/// </summary>
		public Guid GUID { get { return _dbGUID == "" ? Guid.Empty : new Guid(_dbGUID); } set { _dbGUID = value.ToString(); } }
		public string dbGUID { get { return _dbGUID; } }

		private string _AddinName = "";
		public string AddinName { get { return _AddinName; } set { _AddinName = value; } }

		private string _VersionString = "";
		public string VersionString { get { return _VersionString; } set { _VersionString = value; } }

		public KnownAddin() {}

		public KnownAddin(DataRow InitFromRow)
		{
			// Fallbacks match the field defaults.
			_PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
			_dbGUID = SQLUtility.DBNull(InitFromRow["GUID"], "");
			_AddinName = SQLUtility.DBNull(InitFromRow["AddinName"], "");
			_VersionString = SQLUtility.DBNull(InitFromRow["VersionString"], "");
		}
	}
}
