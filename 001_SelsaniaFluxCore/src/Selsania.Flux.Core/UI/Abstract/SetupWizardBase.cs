/*
 * Base for setup wizard panes: subclasses override the two error properties to point at their own
 * panel and label, and report validation failures from FinishForm.
 */
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Selsania.Flux.Core.Collections;
using Selsania.Flux.Core.UI.Interfaces;

namespace Selsania.Flux.Core.UI.Abstract
{
    public abstract class SetupWizardBase : System.Web.UI.UserControl, IWizardPane
    {
        /// <summary>
        /// Both return null here, so ClearErrorConditions (called by Initialise) and DoLocalError
        /// throw until a subclass overrides them.
        /// </summary>
        protected virtual Panel Base_ErrorContainer { get { return null; } }
        protected virtual Label Base_ErrorLabel { get { return null; } }

        public virtual void Initialise(BaseDictionary settings)
        {
            ClearErrorConditions();
        }

        public virtual bool FinishForm(BaseDictionary settings)
        {
            return true;
        }

        protected void ClearErrorConditions()
        {
            Base_ErrorContainer.Visible = false;
        }

        protected bool DoLocalError(string ErrorMessage)
        {
            Base_ErrorLabel.Text = "<font color=red>";
            Base_ErrorLabel.Text += "<b>Please correct the following error:</b><br/>";
            Base_ErrorLabel.Text += ErrorMessage + "</font>";
            Base_ErrorContainer.Visible = true;

            // Returns false so FinishForm can end with return DoLocalError(...).
            return false;
        }

    }
}
