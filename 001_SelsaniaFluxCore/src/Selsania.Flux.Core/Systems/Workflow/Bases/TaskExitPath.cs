using System;
using Selsania.Flux.Core.Data;
using System.Data;
using Selsania.Flux.Core.Systems.Workflow.Info;

namespace Selsania.Flux.Core.Systems.Workflow.Bases
{
    /// <summary>
    /// An exit path from a tasking: a caption, an optional user interface method
    /// and the groups allowed to use it. Actions can be attached to run when the path is taken.
    /// </summary>
    public class TaskExitPath
    {
        /// <summary>
        /// The primary key
        /// </summary>
        public int PK_ID { get { return _PK_ID; } set { _PK_ID = value; } }
        /// <summary>
        /// The foreign key to the Tasking this exit path is part of
        /// </summary>
        public int FK_TaskingID { get { return _FK_TaskingID; } set { _FK_TaskingID = value; } }
        /// <summary>
        /// The caption to be displayed on the button on the screen for this task when it is in the user interface step
        /// </summary>
        public string Caption { get { return _Caption; } set { _Caption = value; } }
        /// <summary>
        /// The name of the user interface task method to execute.
        /// </summary>
        public string uiTaskMethod { get { return _uiTaskMethod; } set { _uiTaskMethod = value; } }
        /// <summary>
        /// Gets the human readable name of the method of this ExitPath.
        /// </summary>
        public string CalcUITaskMethod
        {
            get
            {
                // An empty method name shows "(none)" without touching the database. Otherwise
                // every read reloads the parent chain and builds a new engine.
                if (uiTaskMethod == "") return "(none)";
                string handlerid = this.ParentTasking.ParentProcess.ParentDefinition.ParentHandler.ID;
                WorkflowEngine engine = new WorkflowEngine(handlerid);
                WorkflowUIMethodInfo info = engine.GetWorkflowUIMethodInfo(uiTaskMethod);
                return info.FriendlyName;
            }
        }
        /// <summary>
        /// Gets the profiled list of taskable groups.
        /// These are the groups that are allowed to access this exit path.
        /// </summary>
        public string CalcCSV_AllowedGroups
        {
            get
            {
                // An empty list means no restriction, so it is shown as "Everyone".
                if (CSV_AllowedGroups == "") return  "Everyone";
                string handlerid = this.ParentTasking.ParentProcess.ParentDefinition.ParentHandler.ID;
                WorkflowEngine engine = new WorkflowEngine(handlerid);
                string result = "";
                // Entries that do not parse, and groups the engine cannot find, are skipped. For
                // "3,x,7" with both groups found, the result is the two group names joined by ",
                // ". int.Parse accepts surrounding spaces, so "3, 7" also works.
                foreach (string strgrp in CSV_AllowedGroups.Split(','))
                {
                    // -1 also marks an unparsable entry, so a literal "-1" in the list is skipped
                    // as well.
                    int intgrp = -1;
                    try { intgrp = int.Parse(strgrp); }
                    catch { intgrp = -1; }
                    if (intgrp != -1)
                    {
                        WorkflowTaskableGroup grp = engine.GetTaskableGroup(intgrp);
                        if (grp != null)
                        {
                            if (result != "") result += ", ";
                            result += grp.GroupName;
                        }
                    }
                }

                // If no entry resolves to a group, the display falls back to "Everyone", the same
                // as an empty list. This affects only the display text.
                if (result == "") return "Everyone";
                return result;
            }
        }
        /// <summary>
        /// A CSV list of the taskablegroup entries allowed to access this exit path.
        /// </summary>
        public string CSV_AllowedGroups { get { return _CSV_AllowedGroups; } set { _CSV_AllowedGroups = value; } }
        /// <summary>
        /// Gets the parent Tasking of this object.
        /// </summary>
        public Tasking ParentTasking
        {
            get
            {
                Taskings mgr = new Taskings();
                // Not cached: each access creates a new manager and looks up FK_TaskingID again.
                return mgr.GetTaskingByID(this.FK_TaskingID);
            }
        }

        //Private data
        private int _PK_ID = -1;
        private int _FK_TaskingID = -1;
        private string _Caption = "";
        private string _uiTaskMethod = "";
        private string _CSV_AllowedGroups = "";

        /// <summary>
        /// Creates an empty TaskExitPath.
        /// </summary>
        public TaskExitPath() { }
        /// <summary>
        /// Loads the TaskExitPath based on a supplied DataRow object.
        /// </summary>
        /// <param name="InitFromRow"></param>
        public TaskExitPath(DataRow InitFromRow)
        {
            // Null columns map to the same defaults as a new object. A row with a null PK_ID
            // therefore reads as unsaved (-1).
            _PK_ID = SQLUtility.DBNull(InitFromRow["PK_ID"], -1);
            _FK_TaskingID = SQLUtility.DBNull(InitFromRow["FK_TaskingID"], -1);
            _Caption = SQLUtility.DBNull(InitFromRow["Caption"], "");
            _uiTaskMethod = SQLUtility.DBNull(InitFromRow["uiTaskMethod"], "");
            _CSV_AllowedGroups = SQLUtility.DBNull(InitFromRow["CSV_AllowedGroups"], "");
        }
        /// <summary>
        /// Adds an action to the list of actions done after this tasking is marked as completed.
        /// </summary>
        /// <param name="Method"></param>
        public void AddAction(string Method)
        {
            // Actions are keyed on this path's PK_ID, so the path has to be saved first. -1 means
            // unsaved.
            if (this.PK_ID == -1) throw new Exception("Cannot add action to an unsaved exit path");
            ExitActions exitactions = new ExitActions();
            ExitAction newaction = new ExitAction();
            newaction.FK_ExitPathID = this.PK_ID;
            // The new action takes the next rank for this path, which puts it after the existing
            // actions.
            newaction.Rank = exitactions.GetNextRank(this.PK_ID);
            newaction.Method = Method;
            newaction.PropertyBag = "";
            exitactions.Save(newaction);
        }
    }
}
