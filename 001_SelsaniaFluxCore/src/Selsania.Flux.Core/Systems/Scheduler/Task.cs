/*
 * Holds one scheduled task loaded from a data row. Apart from PK_ID, every property is read-only,
 * so the values come only from the field defaults or the row constructor.
 */
using System;
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Scheduler
{
    /// <summary>
    /// A scheduled task (row of the coreScheduler* procedures).
    /// </summary>
    public class Task
    {
        /// <summary>
        /// These are the defaults for a task not loaded from a row: key -1, frequency ONCE, and the
        /// current time for both dates, taken when the object is created.
        /// </summary>
        private int _PK_ID = -1;
        private string _TaskName = "";
        private DateTime _ExecuteNext = DateTime.Now;
        private bool _Finished = false;
        private TaskFrequency _Frequency = TaskFrequency.ONCE;
        private int _Interval = 0;
        private int _TimesRemaining = 0;
        private string _Execute = "";
        private bool _TaskExpires = false;
        private DateTime _ExpireTask = DateTime.Now;

        public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
        public string TaskName { get { return _TaskName; } }
        public DateTime ExecuteNext { get { return _ExecuteNext; } }
        public bool Finished { get { return _Finished; } }
        public TaskFrequency Frequency { get { return _Frequency; } }
        public int Interval { get { return _Interval; } }
        public int TimesRemaining { get { return _TimesRemaining; } }
        public string Execute { get { return _Execute; } }
        public bool TaskExpires { get { return _TaskExpires; } }
        public DateTime ExpireTask { get { return _ExpireTask; } }

        /// <summary>
        /// Each column falls back to its field's default when it holds DBNull. So a NULL
        /// ExecuteNext or ExpireTask becomes the time of loading, and a NULL Frequency becomes
        /// ONCE.
        /// </summary>
        public Task(DataRow row)
        {
            _PK_ID = SQLUtility.DBNull(row["PK_ID"], -1);
            _TaskName = SQLUtility.DBNull(row["TaskName"], "");
            _ExecuteNext = SQLUtility.DBNull(row["ExecuteNext"], DateTime.Now);
            _Finished = SQLUtility.DBNull(row["Finished"], false);
            // Frequency is read as an int and cast, so a number outside the enum, such as 9, is
            // kept as that value with no check.
            _Frequency = (TaskFrequency)SQLUtility.DBNull(row["Frequency"], (int)TaskFrequency.ONCE);
            _Interval = SQLUtility.DBNull(row["Interval"], 0);
            _TimesRemaining = SQLUtility.DBNull(row["TimesRemaining"], 0);
            _Execute = SQLUtility.DBNull(row["Execute"], "");
            _TaskExpires = SQLUtility.DBNull(row["TaskExpires"], false);
            _ExpireTask = SQLUtility.DBNull(row["ExpireTask"], DateTime.Now);
        }
    }
}
