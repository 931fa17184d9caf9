/*
 * Runs the data managers against the database inside the hosted application. The tests cover
 * managers and a batch script sharing a caller's connection and transaction, nested transaction
 * calls inside a manager subclass, and text longer than 4000 characters coming back unchanged.
 * Every test makes its names or values unique with a GUID and rolls back or deletes what it wrote.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.Configuration;
using Selsania.Flux.Core.Systems.Security;
using Selsania.Flux.Core.Systems.Workflow.Bases;
using Selsania.Flux.Tests.Host;
using Xunit;

namespace Selsania.Flux.Tests
{
	[Collection("host")]
	public class DataAccessTests
	{
		private readonly FluxHost _Host;
		public DataAccessTests(FluxHost host) { _Host = host; }

		[Fact]
		public void ManagersAndBatchScriptsWorkInTheCallersTransaction()
		{
			string result = _Host.Run(() =>
			{
				string p = Guid.NewGuid().ToString("N");
				string script = Path.GetTempFileName();
				// Two inserts separated by [GO] lines create groups named with the prefix followed
				// by x and y.
				File.WriteAllText(script, "INSERT INTO coreAdminGroups (groupname) VALUES ('" + p + "x')\n[GO]\nINSERT INTO coreAdminGroups (groupname) VALUES ('" + p + "y')\n[GO]\n");
				int id;
				string inside;
				using (SqlConnection c = new SqlConnection(FluxConfig.MainDSN))
				{
					c.Open();
					SqlTransaction t = c.BeginTransaction();
					// The user, the scripted groups and the membership all use c and t, so nothing
					// is committed until the rollback below.
					id = new AdministrationUsers(c, t).Save(new AdministrationUser { EMailAddress = p + "@t.local" });
					new SQLBatchProcessor().ExecuteQueryScriptSQLFile(script, c, t);
					// Reads back through the same transaction, so the ids come from the
					// uncommitted inserts of the script.
					int[] made = new AdministrationGroups(c, t).GetAllGroups().Where(g => g.GroupName.StartsWith(p)).Select(g => g.PK_ID).ToArray();
					new AdministrationUsers(c, t).SetGroups(id, made);
					// Strips the prefix from the group names, giving "x,y", then records that c is
					// still open and still owns t. A manager built without c and t does not see
					// the uncommitted user, so the last item is True.
					inside = string.Join(",", new AdministrationGroups(c, t).GetGroupsForUser(id).Select(g => g.GroupName.Substring(p.Length))) + "," + c.State + "," + (t.Connection == c)
						+ "," + (new AdministrationUsers().GetUserByID(id) == null);
					t.Rollback();
				}
				File.Delete(script);
				// After the rollback, the user is gone and no group carries the prefix, so this
				// part of the result is "True,0".
				return inside + "|" + (new AdministrationUsers().GetUserByID(id) == null) + "," + new AdministrationGroups().GetAllGroups().Count(g => g.GroupName.StartsWith(p));
			});
			Assert.Equal("x,y,Open,True,True|True,0", result);
		}

		/// <summary>A manager whose method saves a group, then a nested step of the same transaction asks for a rollback.</summary>
		private class NestedRollbackGroups : AdministrationGroups
		{
			public void SaveThenRollBackInside(AdministrationGroup group)
			{
				EstablishConnection();
				BeginTransaction();
				Save(group);
				// The inner Begin/End pair nests inside the outer one. The test expects the inner
				// ROLLBACK to hold even though the outer end asks for COMMIT.
				BeginTransaction();
				EndTransaction(EndTransactionMode.ROLLBACK);
				EndTransaction(EndTransactionMode.COMMIT);
				ReleaseConnection();
			}
		}

		[Fact]
		public void ARollbackAskedForInsideTheTransactionIsNotCommittedByTheOuterEnd()
		{
			string result = _Host.Run(() =>
			{
				AdministrationGroup g = new AdministrationGroup { GroupName = Guid.NewGuid().ToString("N") };
				new NestedRollbackGroups().SaveThenRollBackInside(g);
				// Save still gives the group an id, so "True,True" means an id was set and yet no
				// row exists.
				return (g.PK_ID > 0) + "," + (new AdministrationGroups().GetGroupByID(g.PK_ID) == null);
			});
			Assert.Equal("True,True", result);
		}

		[Fact]
		public void TextOver4000CharactersComesBackWhole()
		{
			bool whole = _Host.Run(() =>
			{
				// Each piece is "é€" followed by a number. For 0 to 1499 that is 3000 non-ASCII
				// characters plus 4890 digits, 7890 characters in all.
				string bag = string.Concat(Enumerable.Range(0, 1500).Select(i => "é€" + i));
				ProcessStarts starts = new ProcessStarts();
				ProcessStart ps = new ProcessStart { FK_ProcessID = -1, Rank = 1, Method = "M", PropertyBag = bag };
				starts.Save(ps);
				string read = starts.GetProcessStartByID(ps.PK_ID).PropertyBag;
				starts.DeleteByID(ps.PK_ID);
				return bag.Length > 4000 && read == bag;
			});
			Assert.True(whole);
		}
	}
}
