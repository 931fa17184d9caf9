/*
 * Reads taxonomy categories by id, by parent, or by parent and name through stored procedures. It
 * resolves slash-separated name paths one level at a time and replaces a content node's categories
 * inside one transaction. Each read opens the connection and releases it in a finally block.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.CMS.DataTaxonomy
{
    /// <summary>
    /// Data access for the taxonomy categories and the categories of content nodes.
    /// </summary>
    public class DataTaxonomyTree : BaseManager
    {
        public DataTaxonomyTree()
            : base()
        {
        }

        /// <summary>
        /// Hands a connection and transaction from the caller to BaseManager.
        /// </summary>
        public DataTaxonomyTree(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction)
            : base(CurrentConnection, CurrentTransaction)
        {
        }

        public DataTaxonomyNode GetByID(int ID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsTaxonomyGetByID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ID));
                da.Fill(dt);
            }
            finally
            {
                // Releasing in finally frees the connection even when Fill throws.
                ReleaseConnection();
            }
            // A missing id returns null instead of throwing. If there are several rows, only the
            // first is used.
            if (dt.Rows.Count < 1)
                return null;
            return new DataTaxonomyNode(dt.Rows[0]);
        }

        public DataTaxonomyNode[] GetForParentID(int ParentID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsTaxonomyGetForParentID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@parentid", SqlDbType.Int, 4, ParentID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            // A parent with no children gives an empty array, never null.
            List<DataTaxonomyNode> Result = new List<DataTaxonomyNode>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new DataTaxonomyNode(row));

            return Result.ToArray();
        }

        protected DataTaxonomyNode GetByParentAndName(int ParentID, string Name)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsTaxonomyGetByParentAndName");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@parentid", SqlDbType.Int, 4, ParentID));
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@name", SqlDbType.NVarChar, 200, Name));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            if (dt.Rows.Count < 1)
                return null;
            return new DataTaxonomyNode(dt.Rows[0]);
        }

        /// <summary>
        /// Finds a node by the names from the top of the tree, e.g. "/Regions/Europe".
        /// </summary>
        public DataTaxonomyNode GetPath(string Path)
        {
            // The walk starts at parent id -1, the parent used for top-level names. For
            // "/Regions/Europe", "Regions" is looked up under -1 and "Europe" under the PK_ID of
            // Regions.
            int parentID = -1;
            DataTaxonomyNode node = null;
            foreach (string s in Path.Split('/'))
            {
                // Leading, trailing or doubled slashes give empty segments, which are skipped. So
                // "" or "/" returns null.
                if (s == "")
                    continue;
                node = GetByParentAndName(parentID, s);
                // One missing name ends the walk with null, even if deeper names exist elsewhere.
                if (node == null)
                    return null;
                parentID = node.PK_ID;
            }
            return node;
        }

        /// <summary>
        /// Replaces the categories of a content node (duplicate ids are stored once).
        /// </summary>
        public void SetForContent(int ContentID, List<int> CategoryIDs)
        {
            // The clear and all inserts share one transaction, so a failure part-way leaves the
            // old categories in place.
            try
            {
                EstablishConnection();
                BeginTransaction();
                SqlCommand cmd = CreateSqlCommand("coreCmsTaxonomyClearForContent");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.ExecuteNonQuery();

                // Keeps ids already inserted. For [3, 5, 3], only 3 and 5 are added. An empty list
                // just clears the categories.
                List<int> added = new List<int>();
                foreach (int id in CategoryIDs)
                {
                    if (added.Contains(id))
                        continue;
                    added.Add(id);
                    SqlCommand cmd2 = CreateSqlCommand("coreCmsTaxonomyAddForContent");
                    cmd2.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                    cmd2.Parameters.Add(SQLUtility.ParameterIn("@categoryid", SqlDbType.Int, 4, id));
                    cmd2.ExecuteNonQuery();
                }

                // The commit comes before the release, so the connection is still open to finish
                // the transaction.
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
            }
            catch
            {
                // Errors from the rollback and release are swallowed so that the bare throw
                // rethrows the first exception with its stack.
                try { EndTransaction(EndTransactionMode.ROLLBACK); }
                catch { }
                try { ReleaseConnection(); }
                catch { }
                throw;
            }
        }
    }
}
