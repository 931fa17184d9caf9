/*
 * Keeps one BaseDictionary per user session under the "SetupDic" key, creating it on first read,
 * and exposes its items as an array.
 */
using System.Web;
using System.Web.SessionState;

namespace Selsania.Flux.Core.Collections
{
	public class SessionDictionary
	{
		public static BaseDictionary Config 
		{
			get
			{

				// Needs a current HTTP request with session state enabled.
				HttpSessionState session = HttpContext.Current.Session;
				object val = session["SetupDic"];

				if (val == null) 
				{
					BaseDictionary dic = new BaseDictionary();
					session["SetupDic"] = dic;
					return (BaseDictionary)session["SetupDic"];
				}
				else return (BaseDictionary)val;

			}
		}

		public static BaseDictionary.DictionaryItem [] AsArray()
		{
			return Config.ToArray();
		}

	}
}
