/*
 * Validator that accepts an integer content id other than -1, checking on the server and, when
 * rendering uplevel, on the client through a script function.
 */
using System;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.UI.Controls.Base;

namespace Selsania.Flux.Core.UI.Controls
{
    public class ContentLinkValidator : Base.BaseValidator
    {
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            LoadClientScript(
                "ContentLink/clv.js",
                "Selsania.Flux.Core.UI.Controls.ContentLinkValidator");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (RenderUplevel)
            {
                // evaluationfunction names the client-side function that the ASP.NET validation
                // script calls, and it is written only when uplevel rendering is on.
                writer.AddAttribute("evaluationfunction", "CL_Validate");
            }
        }

        protected override bool EvaluateIsValid()
        {
            try
            {
                string valueToValidate = GetControlValidationValue(ControlToValidate);
                // "42" passes and "-1" fails; empty or non-numeric text makes int.Parse throw, and
                // the catch turns that into a failure.
                int idValue = int.Parse(valueToValidate);
                if (idValue == -1) return false;
                return true;
            }
            catch 
            {
                // Errors are simply false ids, no need to handle.
                return false;
            }
        }
    }
}
