/*
 * Base class for data managers that lets nested calls share one SQL connection and one
 * transaction. Each data method calls EstablishConnection and then ReleaseConnection in a finally
 * block. Transactional work sits between BeginTransaction and EndTransaction, which need the
 * connection to be open. Reference counts let an outer method call inner ones without closing the
 * connection or ending the transaction early. A connection or transaction passed to a constructor
 * is used here but is never closed, committed or rolled back by this class.
 */
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core;
using Selsania.Flux.Core.Services.Configuration;

namespace Selsania.Flux.Core.Data {
	public class BaseManager {
		protected System.Data.SqlClient.SqlConnection ThisConnection = null;
		/// <summary>
		/// Set only when this instance created the connection, which is what lets ReleaseConnection
		/// close it.
		/// </summary>
		protected bool bEstablishedConnection = false;
		protected System.Data.SqlClient.SqlTransaction ThisTransaction = null;
		/// <summary>
		/// Set only when this instance began the transaction; a transaction passed in is never
		/// ended here.
		/// </summary>
		protected bool bStartedTransaction = false;
		protected bool bRollbackRequested = false; // a nested method asked for a rollback, so the outermost end must not commit

		protected int iConnectionCount = 0; // this is a connection refcount (for those super clever methods that call multiple methods in this class)
		protected int iTransactionCount = 0; // this is a transaction refcount (for those super clever methods that call multiple methods in this class)

		public BaseManager() {
			
		}
		public BaseManager(System.Data.SqlClient.SqlConnection CurrentConnection) {
			ThisConnection = CurrentConnection;
		}
		public BaseManager(System.Data.SqlClient.SqlConnection CurrentConnection, System.Data.SqlClient.SqlTransaction CurrentTransaction) {
			ThisConnection = CurrentConnection;
			ThisTransaction = CurrentTransaction;
		}
		protected void EstablishConnection() {
			if(ThisConnection == null) {
				ThisConnection = new SqlConnection(FluxConfig.MainDSN);
				bEstablishedConnection = true;
			}
			if(!IsConnected) ThisConnection.Open();
			// Counted even when the connection was supplied or already open, so every call must be
			// paired with ReleaseConnection.
			iConnectionCount ++;
		}
		protected void ReleaseConnection() {
			iConnectionCount--;
			// if we opened it we will close it (if its the last reference)
			if(bEstablishedConnection) {
				if(ThisConnection != null) {
					// Example: an outer method establishes (count 1) and calls an inner one that
					// establishes (2) and releases (1); the connection stays open until the outer
					// release brings the count to 0.
					if(iConnectionCount > 0 ) return;
					ThisConnection.Close();
					ThisConnection.Dispose();
					ThisConnection = null;
				}
			}
		}

		protected void BeginTransaction() {
			if(ThisTransaction == null) { 
				// Requires an open ThisConnection, so EstablishConnection must be called first.
				ThisTransaction = ThisConnection.BeginTransaction();
				bStartedTransaction = true;
			}
			iTransactionCount++;
		}
		protected void EndTransaction(EndTransactionMode mode) {
			iTransactionCount --;

			if(bStartedTransaction) {
				if(ThisTransaction != null) {
					if(mode == EndTransactionMode.ROLLBACK) bRollbackRequested = true;
                    // Example: an inner EndTransaction(ROLLBACK) drops the count from 2 to 1,
                    // records the request and returns; the outer EndTransaction(COMMIT) at 0 then
                    // rolls back instead of committing.
                    if(iTransactionCount > 0) return;

					if(mode == EndTransactionMode.COMMIT && !bRollbackRequested)
						ThisTransaction.Commit();
					else
						ThisTransaction.Rollback();
					bRollbackRequested = false;

					ThisTransaction.Dispose();
					ThisTransaction = null;
				}
			}
		}
		
		protected bool IsConnected {
			get {
				if(ThisConnection==null) return false;
				if(ThisConnection.State == ConnectionState.Broken) return false;
				if(ThisConnection.State == ConnectionState.Closed) return false;
				if(ThisConnection.State == ConnectionState.Connecting) return false;
				// Executing and Fetching count as connected, so EstablishConnection does not call
				// Open on a busy connection.
				if(ThisConnection.State == ConnectionState.Executing) return true;
				if(ThisConnection.State == ConnectionState.Fetching) return true;
				if(ThisConnection.State == ConnectionState.Open) return true;
				return false;
			}
		}

		protected System.Data.SqlClient.SqlCommand CreateSqlCommand(string SQLCommandText) {
			System.Data.SqlClient.SqlCommand s = null;
			if(ThisTransaction != null)
				s= new System.Data.SqlClient.SqlCommand(SQLCommandText, ThisConnection, ThisTransaction);
			else
				s= new System.Data.SqlClient.SqlCommand(SQLCommandText, ThisConnection);
			s.CommandType = CommandType.StoredProcedure;
			return s;
		}
		protected System.Data.SqlClient.SqlDataAdapter CreateDataAdapter(string SQLCommandText) {
			System.Data.SqlClient.SqlDataAdapter sda = new System.Data.SqlClient.SqlDataAdapter(SQLCommandText, ThisConnection);
			sda.SelectCommand.CommandType = CommandType.StoredProcedure;
			if(ThisTransaction != null) sda.SelectCommand.Transaction = ThisTransaction;
			return sda;
		}
	}
}
