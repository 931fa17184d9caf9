using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;

namespace Selsania.Flux.Tests.Host
{
	/// <summary>Inside a FluxHost.Run lambda: starts a new request, signed in as the user with this e-mail (null: nobody).</summary>
	public static class Requests
	{
		/// <summary>
		/// Replaces the current context, dropping the lambda's earlier request; Run clears it again
		/// when the lambda ends. The signed-in user has no roles.
		/// </summary>
		public static void SignIn(string email)
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", TextWriter.Null));
			if (email != null)
				HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(email, "Forms"), new string[0]);
		}
	}
}
