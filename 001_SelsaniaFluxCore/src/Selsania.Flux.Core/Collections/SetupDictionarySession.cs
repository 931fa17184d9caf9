/*
 * Builds a SQL Server connection string from the setup values held in the session.
 */
namespace Selsania.Flux.Core.Collections
{
	public class SetupDictionarySession : SessionDictionary
	{
		public static string GetConnectionString(bool WithDatabase)
		{
			string cstring = "";
			cstring += "server=" + Config["SQLServer"] + ";";
			// Any SQLAuthMode other than WINDOWS or SQL adds no credentials part.
			if (Config["SQLAuthMode"] == "WINDOWS") cstring += "trusted_connection=yes;";
			if (Config["SQLAuthMode"] == "SQL") cstring += "user=" + Config["SQLServerUsername"] + ";pwd=" + Config["SQLServerPassword"] + ";";
			// With server "db1", mode WINDOWS and database "Flux", the result is
			// "server=db1;trusted_connection=yes;database=Flux;Language=British;".
			if (WithDatabase) cstring += "database=" + Config["SQLServerDatabase"] + ";";
			cstring += "Language=British;";
			return cstring;
		}
	}
}
