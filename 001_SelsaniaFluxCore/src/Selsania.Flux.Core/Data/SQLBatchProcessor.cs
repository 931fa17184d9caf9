using System;
using System.Data.SqlClient;

namespace Selsania.Flux.Core.Data
{
	public class SQLBatchProcessor
	{	
		public void ExecuteQueryScriptSQLFile(string SQLFilename, SqlConnection c, SqlTransaction t)
		{
			// The default separator is the literal text "[GO]".
			ExecuteQueryScriptSQLFile(SQLFilename, "[GO]", c, t);
		}

		public void ExecuteQueryScriptSQLFile(string SQLFilename, string commandIdentifier, SqlConnection c, SqlTransaction t)
		{

			// read file 
			System.IO.StreamReader sr = new System.IO.StreamReader(SQLFilename);
			// The whole script is read into memory before anything runs.
			string sql = sr.ReadToEnd();
			sr.Close();

			// now execute 
			ExecuteQueryScriptSQL(sql, commandIdentifier, c, t);

		}

		private void ExecuteQueryScriptSQL(string SQLSource, string commandIdentifier, SqlConnection c, SqlTransaction t)
		{
			string[] commands = SplitSQLBatchOn(SQLSource, commandIdentifier);
			foreach(string command in commands)
			{
				// Each block is its own command on the given connection and transaction; an
				// exception stops the blocks after it.
				SqlCommand comm = new SqlCommand(command, c, t);
				comm.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Splits SQL into execution blocks seperated by the command identifier.
		/// 
		/// Histroically this was 'GO'.
		/// </summary>
		private string[] SplitSQLBatchOn(string ScriptSource, string commandID)
		{
			System.Collections.ArrayList outputArray = new System.Collections.ArrayList();
			int commandIDLength = commandID.Length;
			// Example: "A[GO][GO]B" gives {"A", "B"}.
			int i = ScriptSource.IndexOf(commandID);
			int lastCommandIdx = 0;

			// No instances of commandID, return array of one element (whole script).
			if (i==-1)
			{
				// With no separator the whole script is a single block.
				string [] o = new string[1];
				o[0] = ScriptSource;
				return o;
			}

			while(i > -1)
			{
				// find the command from the previous commandIdx to this one. 
				string commandSQL = ScriptSource.Substring(lastCommandIdx, i-lastCommandIdx);
				// Skips the empty text between adjacent separators; whitespace-only blocks are
				// kept.
				if (commandSQL != "") outputArray.Add(commandSQL);

				lastCommandIdx = i+commandIDLength;
				i = ScriptSource.IndexOf(commandID, lastCommandIdx);

				// and final command.
				if (i == -1) 
				{
					// Text after the last separator becomes the final block, if there is any.
					if (lastCommandIdx < ScriptSource.Length) outputArray.Add(ScriptSource.Substring(lastCommandIdx));
				}
			}

			return outputArray.ToArray(typeof(string)) as string[];
		}
	}
}
