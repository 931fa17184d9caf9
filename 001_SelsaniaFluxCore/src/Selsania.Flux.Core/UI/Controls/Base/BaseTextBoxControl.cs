/*
 * Lets derived text boxes include a Flux client script file on their page; registering the same
 * UniqueID again on one page adds nothing more.
 */
using System.Web.UI.WebControls;
using Selsania.Flux.Core.Services.FluxClient;

namespace Selsania.Flux.Core.UI.Controls.Base
{
    /// <summary>
    /// Base of the Flux text box controls.
    /// </summary>
    public class BaseTextBoxControl : TextBox
    {
        protected void LoadClientScript(string ClientJS, string UniqueID)
        {
            Page.ClientScript.RegisterClientScriptInclude(
                UniqueID,
                ClientHelper.GetFluxClientFile(ClientJS));
        }
    }
}
