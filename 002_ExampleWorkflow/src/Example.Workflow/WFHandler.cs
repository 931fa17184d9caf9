using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Core.Systems.Workflow.BaseHandlers;
using Selsania.Flux.Core.Systems.Workflow.Info;
using Selsania.Flux.Core.Systems.Workflow.Attribs;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow;
using Example.Workflow.Objects;
using Selsania.Flux.Core.Systems.Workflow.Enums;

namespace Example.Workflow
{
    /// <summary>
    /// This is an Example Workflow Handler
    /// </summary>
    public class WFHandler : FluxBaseHandler
    {
        /// <summary>
        /// The last entry read, reused while calls keep asking for the same DataID.
        /// </summary>
        private TelephoneBookEntry _Entry = null;

        #region Overridden Data Dictionary items

        /// <summary>
        /// This is a sample workflow Version 2.0 Data dictionary
        /// </summary>
        /// <returns>A list of Data Dictionary Items</returns>
        public override WorkflowDataDictionaryDescriptor GetDataDictionary()
        {
            // The keys added here must match the cases in DataDictionaryItem; a key with no case
            // returns an empty string.
            WorkflowDataDictionaryDescriptor desc = new WorkflowDataDictionaryDescriptor();

            desc.Add("PK_ID", "The Unique Identifier of this telephone book entry");
            desc.Add("Name", "The Name of the person in the telephone book");
            desc.Add("Tel", "The telephone number of the person in the book");
            desc.Add("Notes", "The notes about the person in the book");
            desc.Add("SuperUserEmail", "The email address of a super user within Flux.NET");

            return desc;
        }

        /// <summary>
        /// Returns a Telephone Book Entry based on a DataID
        /// </summary>
        /// <param name="DataID"></param>
        /// <returns></returns>
        private TelephoneBookEntry GetEntry(int DataID)
        {
            // A different DataID reloads the entry. A failed lookup stores null, so the next call
            // queries again.
            if (_Entry == null || _Entry.PK_ID != DataID)
            {
                TelephoneBook teleMan = new TelephoneBook();
                _Entry = teleMan.GetTelephoneBookByID(DataID);
            }

            if (_Entry == null)
                return null;
            else
                return _Entry;
        }

        /// <summary>
        /// Gets the data dictionary item value for a particular key and dataid.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DataID"></param>
        /// <returns></returns>
        public override string DataDictionaryItem(string Key, int DataID)
        {
            TelephoneBookEntry entry = GetEntry(DataID);
            // A missing entry gives an empty string for every key, never null.
            if (entry == null) return "";
            switch (Key)
            {
                case "PK_ID": return entry.PK_ID.ToString();
                case "Name": return entry.Name;
                case "Tel": return entry.Tel;
                case "Notes": return entry.Notes;
                // This key is a fixed value and does not depend on the entry.
                case "SuperUserEmail": return "superuser@mail.example";
            }

            return "";
        }

        /// <summary>
        /// determines whether a workflow can be deleted or not. If there are any 
        /// processes that reside under this workflow within our table the workflow can not be deleted.
        /// </summary>
        /// <param name="DefinitionID"></param>
        /// <returns></returns>
        public override bool CanBeDeleted(int DefinitionID)
        {
            TelephoneBook tele = new TelephoneBook();
            // Any telephone book entry linked to the definition blocks deletion. Otherwise the
            // base handler decides.
            if (tele.GetAllTelephoneBookForWF(DefinitionID).Length > 0)
                return false;
            else
                return base.CanBeDeleted(DefinitionID);
        }

        #endregion

        #region Overridden Workflow Method Calls

        /// <summary>
        /// returns the url for allowing the user to view records
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        /// NOTE: IMPORTANT: The url must be relative to the application root.
        public override string  GetViewURL(Task task)
        {
            // ID carries the task's FK_DataID, the telephone book PK_ID; TaskID carries the task's
            // own key. The "~" keeps the path relative to the application root.
            return string.Format("~/extensions/exampleworkflow/Forms/ui_WFViewForm.aspx?ID={0}&TaskID={1}", task.FK_DataID, task.PK_ID);
        }

        /// <summary>
        /// returns the url for allowing the user to edit records
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        /// NOTE: IMPORTANT: The url must be relative to the application root.
        public override string GetEditURL(Task task)
        {
            // Uses the same query string as the view URL, so both forms read ID and TaskID the
            // same way.
            return string.Format("~/extensions/exampleworkflow/Forms/ui_WFEditForm.aspx?ID={0}&TaskID={1}", task.FK_DataID, task.PK_ID);
        }

        /// <summary>
        /// Sets the process info data to state valid, this simulates approving the record
        /// </summary>
        /// <param name="Engine"></param>
        /// <param name="DataID"></param>
        /// <param name="DataName"></param>
        /// <param name="PropertyBag"></param>
        [WorkflowMethod("Set address book entry valid")]
        public void SetStateValid(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag)
        {
            // State 1 marks the entry as valid. A missing entry is skipped, and Save updates the
            // row because PK_ID is already set.
            TelephoneBook tele = new TelephoneBook();
            TelephoneBookEntry entry = tele.GetTelephoneBookByID(DataID);
            if (entry == null) return;

            entry.State = 1;
            tele.Save(entry);
        }

        /// <summary>
        /// Deletes the telephone book entry the process refers to
        /// </summary>
        /// <param name="Engine"></param>
        /// <param name="DataID"></param>
        /// <param name="DataName"></param>
        /// <param name="PropertyBag"></param>
        [WorkflowMethod("Delete the address book entry")]
        public void DeleteRecord(WorkflowEngine Engine, int ProcessID, int DataID, string DataName, string PropertyBag)
        {
            TelephoneBook tele = new TelephoneBook();
            // The boolean result is ignored. DataID -1 does nothing.
            tele.DeleteByID(DataID);
        }

        /// <summary>
        /// This work flow method returns an approval method to add approval history. 
        /// </summary>
        [WorkflowMethodUI("Add Approval History Note")]
        public string ApprovalHistory(WorkflowEngine Engine, int TaskID, int ExitPathID)
        {
            // Passes the task and exit path IDs on to the page that adds the note.
            return string.Format("~/extensions/exampleworkflow/Forms/ui_WFAddHistory.aspx?TaskID={0}&ExitID={1}", TaskID, ExitPathID);
        }

        /// <summary>
        /// Returns what tasks are presented to who, not a practical example in this case, but it shows how you could implement tasking very easily. 
        /// To display a GUI for users to select groups and users create different method attributes that allow you to call a
        /// GUI prior to task creation.
        /// </summary>
        [WorkflowTaskableMethod("Everyone on the system")]
        public int[] TaskEveryone(WorkflowEngine Engine, UserCallbackType Type, int ProcessID, int DataID, string DataName)
        {
            // Users returns every user ID and Groups every group ID; any other callback type
            // returns null.
            if (Type == UserCallbackType.Users)
            {
                List<int> al = new List<int>();
                AdministrationUsers man = new AdministrationUsers();
                foreach (AdministrationUser user in man.GetAllUsers())
                    al.Add(user.PK_ID);
                return al.ToArray();
            }
            else if (Type == UserCallbackType.Groups)
            {
                List<int> al = new List<int>();
                AdministrationGroups man = new AdministrationGroups();
                foreach (AdministrationGroup group in man.GetAllGroups())
                    al.Add(group.PK_ID);
                return al.ToArray();
            }
            return null;
        }

        #endregion
    }
}
