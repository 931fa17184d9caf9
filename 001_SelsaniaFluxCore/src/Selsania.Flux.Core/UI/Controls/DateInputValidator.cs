/*
 * Validates a date text box on both sides: uplevel browsers get the script function and an
 * allownull attribute, and the server checks again with DateTime.Parse. AllowNulls is kept in
 * ViewState and defaults to false.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Selsania.Flux.Core.UI.Controls
{
	public class DateInputValidator : Base.BaseValidator
	{
		public bool AllowNulls {
			get {
				object o = ViewState["nulls"];
				if (o == null) return false;
				return (bool) o;
			}
			set {
				ViewState["nulls"] = value;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			LoadClientScript("DateInput/DateInputValidator.js", "Selsania.Flux.UI.Controls.DateTimeValidator"); 
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender (writer);
			if (RenderUplevel)
			{
				writer.AddAttribute("evaluationfunction", "MCD_ValidateDateTime");
				writer.AddAttribute("allownull", AllowNulls.ToString());
			}
		}

		protected override bool EvaluateIsValid()
		{// called server side
			try
			{
				// Empty input passes only when AllowNulls is set; any other text must parse in the
				// current culture, so 31/12/2020 fails under en-US, and the parse exception turns
				// into false.
				if (AllowNulls && GetControlValidationValue(ControlToValidate) == "") return true;
				DateTime.Parse(GetControlValidationValue(ControlToValidate));
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
