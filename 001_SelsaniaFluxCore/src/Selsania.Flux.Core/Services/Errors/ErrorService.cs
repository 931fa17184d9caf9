using System;
using System.Web;

namespace Selsania.Flux.Core.Services.Errors
{
	/// <summary>
	/// Refuses the current request with a standard error
	/// </summary>
	public class ErrorService
	{
		public ErrorService()
		{
		}

		/// <summary>
		/// Replaces the response with the error's HTTP status and a short message, then ends it
		/// </summary>
		/// <param name="error">The error to send</param>
		public void DoError(StandardError error)
		{
			int status = (int)error;
			HttpResponse Response = HttpContext.Current.Response;
			Response.Clear();
			Response.StatusCode = status;
			Response.ContentType = "text/plain";
			Response.Write(String.Format("{0} {1}", status, HttpWorkerRequest.GetStatusDescription(status)));
			Response.End();
		}
	}
}
