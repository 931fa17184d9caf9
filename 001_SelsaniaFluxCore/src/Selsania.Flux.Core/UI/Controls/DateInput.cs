using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


using Selsania.Flux.Core.UI.Controls.Base;

namespace Selsania.Flux.Core.UI.Controls
{
	/// <summary>
	/// A form customised input box to handle date info
	/// - this is designed to automate date input and will fire off a calendar widget (much like the VB6 one)
	/// </summary>
	public class DateInput : BaseTextBoxControl
	{
		/// <summary>
		/// Gets the DateTime value of the text (returns the current date and time if the text is not a valid date)
		/// </summary>
		/// <value>The DateTime value.</value>
		public DateTime DateTimeValue
		{
			get
			{
				// DateTime.Parse follows the current culture.
				try
				{
					return DateTime.Parse( this.Text );
				}
				catch
				{
					// Empty or unparseable text gives the current date and time, not an error.
					return DateTime.Now;
				}
			}
		}

		public DateInputType Type
		{
			get
			{
				// When unset, the type defaults to NORMAL.
				object o = ViewState["type"];
				if( o == null )
					return DateInputType.NORMAL;
				return (DateInputType) o;
			}
			set
			{
				ViewState["type"] = value;
			}
		}


		protected override void Render( HtmlTextWriter writer )
		{
			base.Render( writer );
			
			// The type is written unquoted into the onclick, so it must exist as a script
			// identifier on the page.
			string type = "CAL_JUSTDATE";
			if( Type == DateInputType.WITHTIME )
				type = "CAL_WITHTIME";
			
			// ClientID is passed so that the popup can find this textbox in the browser.
			writer.Write( " <img src='{0}' width='16' height='15' style='cursor:pointer;' onclick='__PopupCalendar(this, \"{1}\", {2});'>",
						  Services.FluxClient.ClientHelper.GetFluxClientFile("DateInput/Calendar.gif"),
						  ClientID,
						  type);
		}
		
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );
			
			// The fixed keys make the script and template register once per page, however many
			// DateInputs there are.
			LoadClientScript("DateInput/DateInput.js", "Selsania.Flux.Core.UI.Controls.DateInputJS");

			System.Reflection.Assembly thisExe;
			thisExe = System.Reflection.Assembly.GetExecutingAssembly();

			// The resource name must match the assembly's default namespace and folder path. If it
			// does not, this throws.
			System.IO.Stream fileStream = thisExe.GetManifestResourceStream("Selsania.Flux.Core.UI.Controls.DateTime.HTObject.htf.htm");
			if( fileStream == null ) 	
				throw new Exception("Error reading template resource - OnPreRender DateInput");

			System.IO.StreamReader reader = new System.IO.StreamReader(fileStream);
			string stext = reader.ReadToEnd();

			reader.Close();
			fileStream.Close();
		
			Page.ClientScript.RegisterClientScriptBlock( GetType(),
				"Selsania.Flux.Core.UI.Controls.DateInput.DIV",
				stext
			);
		}
	}
}
