/*
 * Reads and writes audit event records through stored procedures, using the connection and
 * optional transaction held by the BaseManager base. Lookup methods return event classes and
 * application names, optionally narrowed by event type or class. Retrieval methods turn each
 * returned row into a SystemEvent, and management methods delete logged rows. Raise writes one
 * event after a per-severity configuration check. Every method keeps the same order:
 * EstablishConnection, build the adapter or command, execute inside try, and ReleaseConnection in
 * finally, with rows read from the filled DataTable only after release.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Audit
{
    public class SystemEvents : BaseManager
    {
        /// <summary>
        /// The parameterless form leaves connection handling to BaseManager; the other two pass in
        /// an existing connection, and also a transaction, so these commands can run on the
        /// caller's connection and transaction.
        /// </summary>
        public SystemEvents() { }
        public SystemEvents(SqlConnection CurrentConnection) : base(CurrentConnection) { }
        public SystemEvents(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction) : base(CurrentConnection, CurrentTransaction) { }

        #region Event Classes
        
        /// <summary>
        /// Returns one string per row of the Class column, in the order the procedure returns them;
        /// no rows gives an empty array rather than null.
        /// </summary>
        public string[] GetEventClasses()
        {
            List<string> Results = new List<string>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetEventClasses");
                ad.Fill(dtbl);
            }
            finally
            {
                // Runs in finally so the connection is released whether Fill succeeds or throws.
                ReleaseConnection();
            }
            
            // The DataTable holds a disconnected copy of the rows, so they can still be read after
            // ReleaseConnection; a NULL Class value would make the string cast throw
            // InvalidCastException.
            foreach (DataRow row in dtbl.Rows)
                Results.Add((string)row["Class"]);
            
            return Results.ToArray();
        }

        public string[] GetEventClassesInType(EventType ForType)
        {
            List<string> Results = new List<string>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetEventClassesInType");
                // The enum is cast to its int value to match the Int parameter of the procedure.
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@typeid", SqlDbType.Int, 4, (int)ForType));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            foreach (DataRow row in dtbl.Rows)
                Results.Add((string)row["Class"]);

            return Results.ToArray();
        }

        /// <summary>
        /// Same flow as GetEventClasses, but it reads the App column of the result instead of
        /// Class.
        /// </summary>
        public string[] GetAllApplicationClasses()
        {
            List<string> Results = new List<string>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetApplicationClasses");
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            foreach (DataRow row in dtbl.Rows)
                Results.Add((string)row["App"]);

            return Results.ToArray();
        }

        /// <summary>
        /// EventClass is bound as NVarChar(50) exactly as given; no wildcard substitution happens
        /// here, unlike the retrieval methods below.
        /// </summary>
        public string[] GetApplicationClassesInEventClass(string EventClass)
        {
            List<string> Results = new List<string>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetApplicationClassesInEventClass");
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@eventClass", SqlDbType.NVarChar, 50, EventClass));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            foreach (DataRow row in dtbl.Rows)
                Results.Add((string)row["App"]);

            return Results.ToArray();
        }

        /// <summary>
        /// Narrows by both event class and event type, then collects the App column as in the two
        /// methods above.
        /// </summary>
        public string[] GetApplicationClassesInEventClassForType(string EventClass, EventType ForType)
        {
            List<string> Results = new List<string>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetApplicationClassesInEventClassForType");
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@eventClass", SqlDbType.NVarChar, 50, EventClass));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@typeID", SqlDbType.Int, 4, (int)ForType));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }
            foreach (DataRow row in dtbl.Rows)
                Results.Add((string)row["App"]);

            return Results.ToArray();
        }

        #endregion

        #region Event Retrieval

        public SystemEvent[] GetEventsForClassApp(string EventClass, string AppName)
        {
            // An empty class or app name is replaced with the '%' wildcard so that filter matches
            // any value; null is not equal to "" and passes through unchanged.
            if (EventClass == "")
                EventClass = "%";
            if (AppName == "")
                AppName = "%";

            List<SystemEvent> Results = new List<SystemEvent>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetEventsForClassApp");
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@eventClass", SqlDbType.NVarChar, 50, EventClass));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@appName", SqlDbType.NVarChar, 200, AppName));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            // Each row is handed to the SystemEvent(DataRow) constructor, which reads the columns
            // it needs.
            foreach (DataRow row in dtbl.Rows)
                Results.Add(new SystemEvent(row));

            return Results.ToArray();
        }

        /// <summary>
        /// Same as GetEventsForClassApp with an extra event type filter; empty class and app
        /// strings become '%' in the same way.
        /// </summary>
        public SystemEvent[] GetEventsForClassAppAndType(string EventClass, string AppName, EventType ForType)
        {
            if (EventClass == "")
                EventClass = "%";
            if (AppName == "")
                AppName = "%";

            List<SystemEvent> Results = new List<SystemEvent>();
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditGetEventsForClassAppAndType");
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@eventClass", SqlDbType.NVarChar, 50, EventClass));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@appName", SqlDbType.NVarChar, 200, AppName));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@typeid", SqlDbType.Int, 4, ForType));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            foreach (DataRow row in dtbl.Rows)
                Results.Add(new SystemEvent(row));

            return Results.ToArray();
        }

        /// <summary>
        /// Filters by text, user, search type, minimum severity, class, app and date range; empty
        /// EventClass or AppClass strings are passed on as they are, without the '%' substitution
        /// used above.
        /// </summary>
        public SystemEvent[] SearchEvents(string searchText, int UserID, SearchEventType type, EventSeverity minSeverity, string EventClass, string AppClass, DateTime start, DateTime end)
        {
            // The search text is wrapped in wildcards, so 'disk' becomes '%disk%' and can match
            // anywhere within a LIKE comparison.
            string searchPattern = "%" + searchText + "%";
            // Keeps only the day of end and sets the time to 23:59:59, so an end value of 09:15
            // covers events up to the last whole second of that same day; start is passed with its
            // own time untouched.
            DateTime endOfDay = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);
            //Create the results
            List<SystemEvent> Results = new List<SystemEvent>();
            //Create an execute a command
            DataTable dtbl = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter ad = CreateDataAdapter("coreAuditSearchEvents");
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@searchText", SqlDbType.NVarChar, 1024, searchPattern));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@severity", SqlDbType.Int, 4, minSeverity));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@uid", SqlDbType.Int, 4, UserID));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@typeid", SqlDbType.Int, 4, type));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@class", SqlDbType.NVarChar, 50, EventClass));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@app", SqlDbType.NVarChar, 200, AppClass));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@start", SqlDbType.DateTime, 8, start));
                ad.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@end", SqlDbType.DateTime, 8, endOfDay));
                ad.Fill(dtbl);
            }
            finally
            {
                ReleaseConnection();
            }

            //Add each item to the results
            foreach (DataRow row in dtbl.Rows)
                Results.Add(new SystemEvent(row));

            return Results.ToArray();
        }

        #endregion

        #region Management

        /// <summary>
        /// Runs coreAuditClearLogs with no parameters; the affected row count from ExecuteNonQuery
        /// is discarded.
        /// </summary>
        public void ClearLogs()
        {
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreAuditClearLogs");
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// EarlierThan is sent with its full time part, unlike SearchEvents, which moves its end
        /// value to the last second of the day.
        /// </summary>
        public void ClearLogsBefore(DateTime EarlierThan)
        {
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreAuditClearLogsBefore");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@dtstamp", SqlDbType.DateTime, 8, EarlierThan));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }
        
        #endregion

        #region Event Raise
        
        /// <summary>
        /// Writes one event only when the configuration flag for its severity is set; a severity
        /// outside the five listed cases leaves Pass false and nothing is written.
        /// </summary>
        public void Raise(EventSeverity severity, EventType type, int UserID, string EventClass, string EventApp, string MessageFormat, params object[] args)
        {
            bool Pass = false;
            switch (severity)
            {
                case EventSeverity.Trace:
                    if (SystemEventConfiguration.LogTrace)
                        Pass = true;
                    break;
                case EventSeverity.Information:
                    if (SystemEventConfiguration.LogInformation)
                        Pass = true;
                    break;
                case EventSeverity.Important:
                    if (SystemEventConfiguration.LogImportant)
                        Pass = true;
                    break;
                case EventSeverity.Critical:
                    if (SystemEventConfiguration.LogCritical)
                        Pass = true;
                    break;
                case EventSeverity.Error:
                    if (SystemEventConfiguration.LogError)
                        Pass = true;
                    break;
            }

            // The message is built with String.Format inside the try, so placeholders that don't
            // match args throw FormatException after the connection is established, and finally
            // still releases it.
            if (Pass)
            {
                EstablishConnection();
                try
                {
                    SqlCommand cmd = CreateSqlCommand("coreAuditRaise");
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@uid", SqlDbType.Int, 4, UserID));
                    // Severity and type are bound as their int values alongside the user, class
                    // and app.
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@sid", SqlDbType.Int, 4, severity));
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@tid", SqlDbType.Int, 4, type));
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@class", SqlDbType.NVarChar, 50, EventClass));
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@app", SqlDbType.NVarChar, 200, EventApp));
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@message", SqlDbType.NVarChar, 1024, String.Format(MessageFormat, args)));
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    ReleaseConnection();
                }
            }
        }

        /// <summary>
        /// Shortcut that logs the event with EventType.Application.
        /// </summary>
        public void Raise(EventSeverity severity, int UserID, string EventClass, string EventApp, string MessageFormat, params object[] args)
        {     
            this.Raise(severity, EventType.Application, UserID, EventClass, EventApp, MessageFormat, args);
        }

        #endregion
    }

    
}
