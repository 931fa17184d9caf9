/*
 * Turns one event row into a read-only object. Each column is read through SQLUtility.DBNull with
 * a fallback value, so a missing value gives -1, "", Trace, Application or the current time.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Audit
{
    /// <summary>
    /// A logged system event (row of the coreAudit*Events procedures).
    /// </summary>
    public class SystemEvent
    {
        /// <summary>
        /// -1 stands for no id or no user when the row gives none.
        /// </summary>
        private int _PK_ID = -1;
        private int _FK_UserID = -1;
        private EventSeverity _Severity = EventSeverity.Trace;
        private EventType _EventType = EventType.Application;
        private string _Class = "";
        private string _App = "";
        private string _Message = "";
        private DateTime _EventDT = DateTime.Now;

        public int PK_ID { get { return _PK_ID; } }
        public int FK_UserID { get { return _FK_UserID; } }
        public EventSeverity Severity { get { return _Severity; } }
        public EventType EventType { get { return _EventType; } }
        public string Class { get { return _Class; } }
        public string App { get { return _App; } }
        public string Message { get { return _Message; } }
        public DateTime EventDT { get { return _EventDT; } }

        public SystemEvent(DataRow row)
        {
            _PK_ID = SQLUtility.DBNull(row["PK_ID"], -1);
            _FK_UserID = SQLUtility.DBNull(row["FK_UserID"], -1);
            // The stored int is cast to the enum without a range check, so a value outside 0 to 4
            // becomes an unnamed EventSeverity.
            _Severity = (EventSeverity)SQLUtility.DBNull(row["Severity"], (int)EventSeverity.Trace);
            _EventType = (EventType)SQLUtility.DBNull(row["EventType"], (int)EventType.Application);
            _Class = SQLUtility.DBNull(row["Class"], "");
            _App = SQLUtility.DBNull(row["App"], "");
            _Message = SQLUtility.DBNull(row["Message"], "");
            // This fallback is the time the row is read, not the time the event happened.
            _EventDT = SQLUtility.DBNull(row["EventDT"], DateTime.Now);
        }
    }
}
