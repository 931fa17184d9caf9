using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// ensures sure the input element to which the AssetFileUploadValidator is attached to contains
    /// an initial or previously uploaded image.
    /// 
    /// if the image is not selected nor has an
    /// image already uploaded for the item then validation returns FALSE.
    /// </summary>
    public class AssetFileUploadValidator : Base.BaseValidator
    {

        protected override void OnPreRender(EventArgs e)
        {

            base.OnPreRender(e);
            LoadClientScript("AssetFileUpload/afuv.js", "Selsania.Flux.Core.UI.Controls.AssetFileUploadValidator");

        }



        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {

            base.AddAttributesToRender(writer);

            if (RenderUplevel)
            {

                // Names the client function that uplevel browsers call to validate. It is expected
                // to come from afuv.js, registered in OnPreRender.
                writer.AddAttribute("evaluationfunction", "AFU_Validate");}

            }

        
        /// <summary>
        /// On the server, the value is valid only when the validated control gives a non-null,
        /// non-empty value.
        /// </summary>
        protected override bool EvaluateIsValid()

        {
            
            // Any exception while reading the value counts as invalid instead of propagating.
            try
            {
                
                string s = this.GetControlValidationValue(this.ControlToValidate);

                if (s == null || s == "")

                    return false;

                return true;
            }

            catch

            {

                return false;

            }
        
        }


    }
}
