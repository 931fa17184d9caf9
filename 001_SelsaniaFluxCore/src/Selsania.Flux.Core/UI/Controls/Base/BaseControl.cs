/*
 * Base web control with helpers for registering a client stylesheet or script. File names are
 * resolved through ClientHelper.GetFluxClientFile, and each file is registered under a key, so
 * repeated calls on one page emit it once.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.Services.FluxClient;

namespace Selsania.Flux.Core.UI.Controls.Base
{
    /// <summary>
    /// Base FluxControl.
    /// </summary>
    public class BaseControl : WebControl
    {

        protected void LoadClientStyleSheet(string ClientCSS, string UniqueID)
        {

            // The link tag is sent as a client script block keyed by the concrete type and
            // UniqueID; a second registration under the same pair is ignored.
            Page.ClientScript.RegisterClientScriptBlock(

                this.GetType(),
                UniqueID,
                string.Format("<link rel=\"stylesheet\" href=\"{0}\"/>", ClientHelper.GetFluxClientFile(ClientCSS))

                );

        }


        protected void LoadClientScript(string ClientJS, string UniqueID)
        {

            Page.ClientScript.RegisterClientScriptInclude(UniqueID, ClientHelper.GetFluxClientFile(ClientJS));

        }

    }

}
