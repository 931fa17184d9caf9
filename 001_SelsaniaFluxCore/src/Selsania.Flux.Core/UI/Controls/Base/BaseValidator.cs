
/*
 * Validator base that registers a Flux client script under a key and reports invalid until a
 * subclass overrides EvaluateIsValid.
 */
namespace Selsania.Flux.Core.UI.Controls.Base {
	public class BaseValidator : System.Web.UI.WebControls.BaseValidator {
		protected void LoadClientScript(string ClientJS, string UniqueID) {
			this.Page.ClientScript.RegisterClientScriptInclude(UniqueID, Services.FluxClient.ClientHelper.GetFluxClientFile(ClientJS));
		}
		// inheritors need to override this
		protected override bool EvaluateIsValid() {
			return false;
		}
	}
}
