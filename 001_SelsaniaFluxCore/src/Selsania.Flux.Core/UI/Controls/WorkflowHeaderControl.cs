/*
 * Builds a header for a workflow task showing its due date and caption, a back link, and one
 * action per exit path the current user may take. TaskID is kept in ViewState, so on postback
 * CreateChildControls rebuilds the same LinkButtons with CommandHandler attached, which lets their
 * Click events fire. Exit paths with a UI method become hyperlinks to a URL from the
 * WorkflowEngine. The others post back, and CommandHandler then runs the exit action and redirects
 * to the task pad.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Services.Security;

namespace Selsania.Flux.Core.UI.Controls
{
    public class WorkflowHeaderControl : WebControl, INamingContainer
    {
        /// <summary>
        /// Returns -1 when ViewState holds no value.
        /// </summary>
        public int TaskID
        {
            get
            {
                object obj = ViewState["TaskID"];
                if (obj == null)
                    return -1;
                return (int)obj;
            }
            set
            {
                this.ViewState["TaskID"] = value;
            }
        }

        protected override void CreateChildControls()
        {
            // The pad is added before the task lookup, so an unknown task still leaves an empty
            // box in the control tree.
            ShadePadBox pad = new ShadePadBox();
            Controls.Add(pad);

            Task task = new Tasks().GetTasksByID(TaskID);
            if (task == null)
                return;

            WorkflowEngine wf = new WorkflowEngine(task.HandlerCodeID);
            Literal lit_header = new Literal();
            // CalcDue is concatenated as it is, while the caption is HTML-encoded.
            lit_header.Text = " <font color=black><b>Due:</b></font> " + task.CalcDue;
            lit_header.Text = lit_header.Text + " <font color=black><b>Task:</b></font> " + HttpUtility.HtmlEncode(task.TaskCaption);
            lit_header.Text += " <hr/>";
            pad.Controls.Add(lit_header);

            //Back link
            HyperLink back = new HyperLink();
            back.CssClass = "SafeLink";
            back.Text = "[Back to Task List]";
            back.NavigateUrl = "~/admin/Menu/taskpad.aspx";
            pad.Controls.Add(back);
            
            //Load any UI options into the header
            foreach (TaskExitPath path in task.ExitPaths)
            {
                // Paths whose CSV_AllowedGroups check fails for the current user get no link at
                // all.
                if (AdministrationSecurity.IsMemberOfOneGroupID(path.CSV_AllowedGroups))
                {
                    // A non-empty uiTaskMethod means the path needs its own page, so it becomes a
                    // link to the engine's exit URL instead of a postback.
                    if (path.uiTaskMethod != "")
                    {
                        HyperLink hl = new HyperLink();
                        hl.CssClass = "SafeLink";
                        hl.Text = "[" + HttpUtility.HtmlEncode(path.Caption) + "]";
                        hl.NavigateUrl = wf.GetExitUI(path.uiTaskMethod, task.PK_ID, path.PK_ID);
                        pad.Controls.Add(hl);
                    }
                    else
                    {
                        LinkButton lb = new LinkButton();
                        lb.Text = "[" + HttpUtility.HtmlEncode(path.Caption) + "]";
                        lb.CssClass = "SafeLink";
                        lb.CommandName = "ProcessExitPath";
                        // Packs both IDs as 'taskID,pathID', for example task 12 and path 3 give
                        // '12,3', which CommandHandler splits back apart.
                        lb.CommandArgument = String.Format("{0},{1}", task.PK_ID, path.PK_ID);
                        lb.Click += new EventHandler(CommandHandler);
                        pad.Controls.Add(lb);
                    }
                }
            }
        }

        private void CommandHandler(object sender, EventArgs e)
        {
            // Only a LinkButton carrying the ProcessExitPath command is handled; anything else
            // returns without effect.
            if (!(sender is LinkButton))
                return;

            if (!(((LinkButton)sender).CommandName == "ProcessExitPath"))
                return;

            //ok we require a new UI section
            LinkButton lb = (LinkButton)sender;
            string args = lb.CommandArgument;

            if (args == "")
                return;

            // Anything other than exactly two comma-separated parts, or either part failing
            // int.Parse, ends the handler silently.
            string[] arrArgs = args.Split(',');
            if (!(arrArgs.Length == 2))
                return;

            //Get our arguments!
            int taskID = -1;
            int exitPathID = -1;
            try
            {
                taskID = int.Parse(arrArgs[0]);
                exitPathID = int.Parse(arrArgs[1]);
            }
            catch { return; }

            //get the task and path
            Task task = new Tasks().GetTasksByID(taskID);
            TaskExitPath exitPath = new TaskExitPaths().GetTaskExitPathByID(exitPathID);
            
            if (task == null || exitPath == null)
                return;

            //Get the WorkflowEngine for this type.
            WorkflowEngine engine = new WorkflowEngine(task.HandlerCodeID);
            if (engine == null)
                return;

            // After ProcessExitAction, Redirect with true ends the current response, so nothing
            // later in this request runs.
            engine.ProcessExitAction(taskID, exitPathID);
            
            //Refresh the current page so that it pres up any assignments (may be none for these tasks)
            this.Page.Response.Redirect("~/admin/menu/taskpad.aspx", true);
        }
    }
}
