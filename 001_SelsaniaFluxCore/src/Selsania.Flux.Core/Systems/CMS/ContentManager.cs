/*
 * Reads and changes content tree nodes through stored procedures. Each method opens the connection
 * with EstablishConnection from the base class and releases it in a finally or catch block. Read
 * methods fill a DataTable and wrap each row in a ContentObject. Checkout, checkin, rollback,
 * submission and delete clear the node's CMS workflow before they change it. Renames and moves run
 * in a transaction and then call RewritePaths, which recomputes the stored paths of the node's
 * descendants by calling itself for each child. Save chooses insert or update by PK_ID and
 * re-reads the result through a new versioned manager.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selsania.Flux.Core.Data;
using System.Collections.Generic;
using Selsania.Flux.Core.Extensions;
using Selsania.Flux.Core.Systems.CMS.DataTaxonomy;
using Selsania.Flux.Core.Systems.Workflow;
using Selsania.Flux.Core.Systems.CMS.TemplateGallery;
using System.Web;
using System.IO;

namespace Selsania.Flux.Core.Systems.CMS
{
    public class ContentManager:BaseManager
    {
        /// <summary>
        /// Defaults are live mode with embargo dates honoured. The constructors that take a
        /// versioned flag change these two fields.
        /// </summary>
        protected ContentManagerMode Mode=ContentManagerMode.LIVE;
        protected ContentManagerDateMode DateMode=ContentManagerDateMode.EMBARGO;

        public ContentManager()
            : base()
        {
        }

        /// <summary>
        /// true gives VERSIONED with dates ignored. false gives the same LIVE/EMBARGO pair as the
        /// parameterless constructor.
        /// </summary>
        public ContentManager(bool versioned)
            : base()
        {
            if (versioned)
            {
                Mode = ContentManagerMode.VERSIONED;
                DateMode = ContentManagerDateMode.IGNORE;
            }
            else
            {
                Mode = ContentManagerMode.LIVE;
                DateMode = ContentManagerDateMode.EMBARGO;
            }
        }

        /// <summary>
        /// Sets the two modes separately. For example, (true, true) gives VERSIONED with EMBARGO, a
        /// pair the one-flag constructor cannot produce.
        /// </summary>
        public ContentManager(bool versioned,bool honourdates)
            : base()
        {
            if (versioned)
                Mode = ContentManagerMode.VERSIONED;
            else
                Mode = ContentManagerMode.LIVE;
            if (honourdates)
                DateMode = ContentManagerDateMode.EMBARGO;
            else
                DateMode = ContentManagerDateMode.IGNORE;
        }

        /// <summary>
        /// Hands the connection to the base class. Mode and DateMode keep their LIVE/EMBARGO
        /// defaults.
        /// </summary>
        public ContentManager(SqlConnection CurrentConnection)
            : base(CurrentConnection)
        {
        }

        /// <summary>
        /// Same flag mapping as the two-flag constructor, on a supplied connection.
        /// </summary>
        public ContentManager(bool versioned, bool honourdates, SqlConnection CurrentConnection)
            : base(CurrentConnection)
        {
            if (versioned)
                Mode = ContentManagerMode.VERSIONED;
            else
                Mode = ContentManagerMode.LIVE;
            if (honourdates)
                DateMode = ContentManagerDateMode.EMBARGO;
            else
                DateMode = ContentManagerDateMode.IGNORE;
        }

        /// <summary>
        /// Uses the supplied connection and transaction. The modes stay at their defaults.
        /// </summary>
        public ContentManager(SqlConnection CurrentConnection, SqlTransaction CurrentTransaction)
            : base(CurrentConnection, CurrentTransaction)
        {
        }

        /// <summary>
        /// Same flag mapping as the two-flag constructor, on a supplied connection and transaction.
        /// </summary>
        public ContentManager(bool versioned, bool honourdates, SqlConnection CurrentConnection, SqlTransaction CurrentTransaction)
            : base(CurrentConnection, CurrentTransaction)
        {
            if (versioned)
                Mode = ContentManagerMode.VERSIONED;
            else
                Mode = ContentManagerMode.LIVE;
            if (honourdates)
                DateMode = ContentManagerDateMode.EMBARGO;
            else
                DateMode = ContentManagerDateMode.IGNORE;
        }

        /// <summary>
        /// Returns the children of ParentID in the order the stored procedure applies. The sort
        /// enum is sent by its name and the direction as its integer value. No rows give an empty
        /// array rather than null.
        /// </summary>
        public ContentObject[] AdxGetByParentID(int ParentID,ContentObjectSortOrder Sort, DataSortDirection SortDirection)
        {
            DataTable dt = new DataTable();

            // The connection is opened before the try, so the finally block runs only once it has
            // been established.
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetByParentID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@ParentID", SqlDbType.Int, 4, ParentID));
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@SortExpression", SqlDbType.NVarChar, 50, Sort.ToString()));
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@SortDirection", SqlDbType.Int, 4, (int)SortDirection));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            // Rows are turned into objects after the connection is released, since the filled
            // DataTable holds the data on its own.
            List<ContentObject> Result = new List<ContentObject>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new ContentObject(row));

            return Result.ToArray();
        }

        /// <summary>
        /// Returns an object built from the first row for the ID, or null when no row comes back.
        /// </summary>
        public ContentObject AdxGetByID(int ContentID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetByID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ContentID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            if (dt == null)
                return null;
            if (dt.Rows.Count < 1)
                return null;
            return new ContentObject(dt.Rows[0]);
        }

        /// <summary>
        /// Fetches one stored version of a node, or null when that version is not found.
        /// </summary>
        public ContentObject AdxGetByIDAndVersion(int ContentID,int VersionNumber)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetByIDAndVersion");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@id", SqlDbType.Int, 4, ContentID));
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@version", SqlDbType.Int, 4, VersionNumber));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            if (dt == null)
                return null;
            if (dt.Rows.Count < 1)
                return null;
            return new ContentObject(dt.Rows[0]);
        }

        /// <summary>
        /// One ContentObject per version row of the node. No versions give an empty array.
        /// </summary>
        public ContentObject[] AdxGetAllVersionsFor(int ContentID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetVersionsForID");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@ContentID", SqlDbType.Int, 4, ContentID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            List<ContentObject> Result = new List<ContentObject>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new ContentObject(row));

            return Result.ToArray();

        }

        /// <summary>
        /// Nodes currently checked out to the user, as rows from the stored procedure.
        /// </summary>
        public ContentObject[] AdxGetCheckoutsFor(int UserID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetCheckoutsFor");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@UserID", SqlDbType.Int, 4, UserID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            List<ContentObject> Result = new List<ContentObject>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new ContentObject(row));

            return Result.ToArray();
        }

        /// <summary>
        /// Nodes waiting for submission for the user. No matches give an empty array.
        /// </summary>
        public ContentObject[] AdxGetWaitingSubmissionFor(int UserID)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetWaitingSubmissionFor");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@UserID", SqlDbType.Int, 4, UserID));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            List<ContentObject> Result = new List<ContentObject>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new ContentObject(row));

            return Result.ToArray();
        }

        /// <summary>
        /// Takes no parameters, so which nodes count as expired is decided by the stored procedure
        /// alone.
        /// </summary>
        public ContentObject[] AdxGetExpiredNodes()
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetExpired");
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            List<ContentObject> Result = new List<ContentObject>();
            foreach (DataRow row in dt.Rows)
                Result.Add(new ContentObject(row));

            return Result.ToArray();
        }

        /// <summary>
        /// Looks up a child by node name under a parent. AdxGetByPath calls it once per path
        /// segment.
        /// </summary>
        public ContentObject AdxGetByParentAndName(int ParentID,string Name)
        {
            DataTable dt = new DataTable();
            EstablishConnection();
            try
            {
                SqlDataAdapter da = CreateDataAdapter("coreCmsAdxGetByParentAndName");
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@parentid", SqlDbType.Int, 4, ParentID));
                da.SelectCommand.Parameters.Add(SQLUtility.ParameterIn("@nodename", SqlDbType.NVarChar, 100, Name));
                da.Fill(dt);
            }
            finally
            {
                ReleaseConnection();
            }
            if (dt == null)
                return null;

            if (dt.Rows.Count < 1)
                return null;

            return new ContentObject(dt.Rows[0]);
        }

        /// <summary>
        /// Walks Path one segment at a time from ParentID, and each child found becomes the parent
        /// for the next segment. Empty segments from leading, trailing or doubled slashes are
        /// skipped, so "a//b/" resolves like "a/b". The first missing segment returns null. A path
        /// made only of slashes also returns null, because co is never set. A null Path throws from
        /// Split.
        /// </summary>
        public ContentObject AdxGetByPath(int ParentID, string Path)
        {
            string[] splitpath = Path.Split('/');
            if (splitpath.Length < 1)
                return null;

            int currentParentID = ParentID;
            ContentObject co=null;
            foreach (string s in splitpath)
            {
                if (s == "")
                    continue;
                co = AdxGetByParentAndName(currentParentID, s);
                if (co == null)
                    return null;
                // Descend: the next segment is looked up among this node's children.
                currentParentID = co.PK_ID;
            }


            return co;
        }

        /// <summary>
        /// An ID of -1 means no node and is ignored. Any CMS workflow in progress for the node is
        /// cleared before the checkout is recorded.
        /// </summary>
        public void CheckOut(int ContentID,int OwnerID)
        {
            if (ContentID == -1)
                return;
            // No transaction covers this step and the checkout command, so a failing checkout does
            // not restore the workflow state cleared here.
            ClearWorkflowFor(ContentID);
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsCheckout");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@OwnerID", SqlDbType.Int, 4, OwnerID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Clears the node's workflow, then records the checkin with its notes, which are sent as a
        /// Text parameter.
        /// </summary>
        public void CheckIn(int ContentID, int OwnerID, string CheckinNotes)
        {
            if (ContentID == -1)
                return;
            ClearWorkflowFor(ContentID);
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsCheckin");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@OwnerID", SqlDbType.Int, 4, OwnerID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@Notes", SqlDbType.Text, 16, CheckinNotes));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Clears workflow processing, then asks the stored procedure to restore the given version
        /// number on behalf of OwnerID.
        /// </summary>
        public void RollbackTo(int ContentID, int RollbackVersion, int OwnerID)
        {
            if (ContentID == -1)
                return;
            ClearWorkflowFor(ContentID);
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsRollbackTo");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@VersionNumber", SqlDbType.Int, 4, RollbackVersion));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@OwnerID", SqlDbType.Int, 4, OwnerID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Builds a new WorkflowEngine bound to the CMS workflow ID and drops its processing state
        /// for the content ID. The engine is not given this manager's connection or transaction.
        /// </summary>
        protected void ClearWorkflowFor(int ContentID)
        {
            WorkflowEngine wfEngine = new WorkflowEngine(Constants.CMSWorkflowID);
            wfEngine.ClearProcessingFor(ContentID);
        }

        /// <summary>
        /// Loads the node first so its title is available for the workflow. If the node is not
        /// found, the method does nothing. After the submit procedure runs, a WorkflowDefinition of
        /// -1 publishes straight away instead of starting a workflow.
        /// </summary>
        public void SubmitForApproval(int ContentID, int WorkflowDefinition, int OwnerID)
        {
            if (ContentID == -1)
                return;
            // A new versioned manager does the lookup, whatever mode this instance is in.
            ContentManager cm = new ContentManager(true);
            ContentObject obj = cm.AdxGetByID(ContentID);
            if (obj == null)
                return;
            ClearWorkflowFor(ContentID);
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsSubmitForApproval");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
            // Starts the workflow after the connection has been released, using the node title
            // loaded earlier.
            if (WorkflowDefinition != -1)
            {
                WorkflowEngine wfEngine = new WorkflowEngine(Constants.CMSWorkflowID);
                wfEngine.BeginProcessing(WorkflowDefinition, ContentID, obj.NodeTitle);
            }
            else
            {
                PublishVersion(ContentID,OwnerID);
            }
        }

        /// <summary>
        /// VersionLimit comes from the optional VersionLimit item under /Flux/CMS/Settings/. The
        /// content type's LimitVersions replaces it when that is positive. Example: a setting of 10
        /// and a type limit of 3 give 3, while a type limit of 0 keeps 10.
        /// </summary>
        public void PublishVersion(int ContentID, int OwnerID)
        {
            if (ContentID == -1)
                return;
            int VersionLimit = -1;
            try
            {
                AddinTreeNode node = AddinTree.Tree.GetTreeNodeNoThrow("/Flux/CMS/Settings/");
                if (node != null && node.Children["VersionLimit"] != null)
                    VersionLimit = Convert.ToInt32(node.BuildChildItem("VersionLimit",this));
                ContentObject obj = AdxGetByID(ContentID);
                ContentType ct = obj.TypeTemplate;
                if (ct.LimitVersions > 0)
                    VersionLimit = ct.LimitVersions;
            }
            catch
            {
                // Any failure while working out the limit, such as a missing node leaving obj
                // null, resets it to -1, even if the setting was already read. Publishing still
                // goes ahead.
                VersionLimit = -1;
            }
            
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsPublishVersion");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@OwningUserID", SqlDbType.Int, 4, OwnerID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@VersionCount", SqlDbType.Int, 4, VersionLimit));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Asks the stored procedure to raise the node's rank among its siblings. An ID of -1 is
        /// ignored.
        /// </summary>
        public void RankUp(int ContentID)
        {
            if (ContentID == -1)
                return;
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsRankUp");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }

        }

        /// <summary>
        /// The counterpart of RankUp, sent to coreCmsRankDown. An ID of -1 is ignored.
        /// </summary>
        public void RankDown(int ContentID)
        {
            if (ContentID == -1)
                return;
            EstablishConnection();
            try
            {
                SqlCommand cmd = CreateSqlCommand("coreCmsRankDown");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.ExecuteNonQuery();
            }
            finally
            {
                ReleaseConnection();
            }
        }

        /// <summary>
        /// Reparents the node and rewrites the paths below the new parent in one transaction. Any
        /// failure rolls back, releases the connection and rethrows the exception.
        /// </summary>
        public void MoveParent(int ContentID, int NewParentID)
        {
            if (ContentID == -1)
                return;
            try
            {
                EstablishConnection();
                BeginTransaction();
                SqlCommand cmd = CreateSqlCommand("coreCmsMoveParent");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@newparent", SqlDbType.Int, 4, NewParentID));
                cmd.ExecuteNonQuery();
                // RewritePaths starts from the new parent, so every child of that parent, the
                // moved node among them, gets its path recomputed down the whole subtree.
                if (!RewritePaths(NewParentID))
                    throw new Exception("Couldn't re-write paths");
                
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
            }
            catch
            {
                // Rollback and release are each wrapped, so a second failure cannot replace the
                // exception rethrown below.
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// An empty name throws before any work. An ID of -1 reports success without doing
        /// anything. Unlike MoveParent, other failures are caught and reported as false.
        /// </summary>
        public bool SetNodeName(int ContentID, string NewName)
        {
            if (NewName == "")
                throw new Exception("Cannot set node name to an empty string!");
            if (ContentID == -1)
                return true;
            try
            {
                EstablishConnection();
                BeginTransaction();
                SqlCommand cmd = CreateSqlCommand("coreCmsChangeName");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@newname", SqlDbType.NVarChar, 100, NewName));
                cmd.ExecuteNonQuery();
                // A node's stored path holds only its ancestors, so a rename changes the paths of
                // its descendants, not its own. The rewrite therefore starts at the renamed node.
                if (!RewritePaths(ContentID))
                    throw new Exception("Couldn't re-write paths");
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
                return true;
            }
            catch
            {
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Sets each child's path to the parent's NodePath plus NodeName plus "/", then recurses so
        /// grandchildren pick up the new child paths. Example: a parent with NodePath "/a/" and
        /// NodeName "b" gives its children "/a/b/". Each level calls BeginTransaction and
        /// EndTransaction around its own work. Any failure rolls back and returns false.
        /// </summary>
        public bool RewritePaths(int ContentID)
        {
            try
            {
                EstablishConnection();
                BeginTransaction();
                ContentObject parent = AdxGetByID(ContentID);
                string parentpath = "";
                // When ContentID is not found, parentpath stays empty, so its children get "/" as
                // their path.
                if (parent != null)
                    parentpath = parent.NodePath + parent.NodeName;
                parentpath += "/";

                ContentObject[] children = AdxGetByParentID(ContentID, ContentObjectSortOrder.RANK, DataSortDirection.ASCENDING);
                foreach (ContentObject co in children)
                {
                    SqlCommand cmd = CreateSqlCommand("coreCmsUpdatePath");
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, co.PK_ID));
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@newpath", SqlDbType.NVarChar, 4000, parentpath));
                    cmd.ExecuteNonQuery();
                    // A false from a child level is turned into an exception, so this level rolls
                    // back as well.
                    if (!RewritePaths(co.PK_ID))
                        throw new Exception("Couldn't recurse rewrite paths");
                    
                }
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
            }
            catch
            {
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A PK_ID of -1 marks an unsaved object, which goes to SaveNew with the owner. Otherwise
        /// Update is used and OwnerID is not passed on.
        /// </summary>
        public ContentObject Save(ContentObject obj, int OwnerID)
        {
            if (obj.PK_ID == -1)
                return SaveNew(obj, OwnerID);
            else
                return Update(obj);
        }

        protected ContentObject SaveNew(ContentObject obj, int OwnerID)
        {
            if (obj.NodeName == "")
                throw new Exception("Cannot save a new content object with an empty NodeName!");
            // RecalculatePath runs before the parameters are built, so @NodePath gets its result.
            obj.RecalculatePath();
            try
            {
                EstablishConnection();
                BeginTransaction();
                SqlCommand cmd = CreateSqlCommand("coreCmsCreateNew");
                // @cid and @vid are in/out parameters seeded with -1. Only @cid is read back after
                // execution.
                SqlParameter pcid = SQLUtility.ParameterInOut("@cid", SqlDbType.Int, 4, -1);
                cmd.Parameters.Add(pcid);
                SqlParameter pvid = SQLUtility.ParameterInOut("@vid", SqlDbType.Int, 4, -1);
                cmd.Parameters.Add(pvid);
                cmd.Parameters.Add(SQLUtility.ParameterIn("@FK_ParentID", SqlDbType.Int, 4, obj.FK_ParentID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@FK_STypeID", SqlDbType.NVarChar, 250, obj.FK_STypeID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@NodeTitle", SqlDbType.NVarChar, 500, obj.NodeTitle));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@NodeName", SqlDbType.NVarChar, 100, obj.NodeName));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@NodePath", SqlDbType.NVarChar, 4000, obj.NodePath));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@UserIDOwner", SqlDbType.Int, 4, OwnerID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@HasEmbargoStart", SqlDbType.Bit, 1, obj.HasEmbargoStart));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@PublishStartDT", SqlDbType.DateTime, 8, obj.PublishStartDT));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@HasEmbargoEnd", SqlDbType.Bit, 1, obj.HasEmbargoEnd));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@PublishUntilDT", SqlDbType.DateTime, 8, obj.PublishUntilDT));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@ExpiryActionID", SqlDbType.Int, 4, obj.ExpiryActionID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@ExpiryActionDataID", SqlDbType.Int, 4, obj.ExpiryActionDataID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@XMLData", SqlDbType.NText, 16, obj.XMLData));
                cmd.ExecuteNonQuery();
                int ContentID = (int)pcid.Value;
                // The taxonomy tree gets this manager's connection and transaction, so the
                // category writes commit or roll back together with the insert.
                DataTaxonomyTree dtt = new DataTaxonomyTree(ThisConnection, ThisTransaction);
                dtt.SetForContent(ContentID, obj.DataTaxonomyCategories);
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
                // The re-read happens after commit and release, on a new versioned manager created
                // without this connection.
                ContentManager cm = new ContentManager(true);
                return cm.AdxGetByID(ContentID);
            }
            catch (Exception e)
            {
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                throw e;
            }
        }



        /// <summary>
        /// Sends the title, embargo flags and dates, expiry action and XML data of an existing
        /// node, then its taxonomy categories, in one transaction. Name, parent and path are not
        /// sent, so renames and moves go through SetNodeName and MoveParent.
        /// </summary>
        protected ContentObject Update(ContentObject obj)
        {
            try
            {
                EstablishConnection();
                BeginTransaction();
                SqlCommand cmd = CreateSqlCommand("coreCmsUpdateVersion");
                cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, obj.PK_ID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@NodeTitle", SqlDbType.NVarChar, 500, obj.NodeTitle));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@HasEmbargoStart", SqlDbType.Bit, 1, obj.HasEmbargoStart));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@PublishStartDT", SqlDbType.DateTime, 8, obj.PublishStartDT));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@HasEmbargoEnd", SqlDbType.Bit, 1, obj.HasEmbargoEnd));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@PublishUntilDT", SqlDbType.DateTime, 8, obj.PublishUntilDT));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@ExpiryActionID", SqlDbType.Int, 4, obj.ExpiryActionID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@ExpiryActionDataID", SqlDbType.Int, 4, obj.ExpiryActionDataID));
                cmd.Parameters.Add(SQLUtility.ParameterIn("@XMLData", SqlDbType.NText, 16, obj.XMLData));
                cmd.ExecuteNonQuery();
                // Category writes share the update's connection and transaction, so a failure here
                // also undoes the version update.
                DataTaxonomyTree dtt = new DataTaxonomyTree(ThisConnection, ThisTransaction);
                dtt.SetForContent(obj.PK_ID, obj.DataTaxonomyCategories);
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
                ContentManager cm = new ContentManager(true);
                return cm.AdxGetByID(obj.PK_ID);
            }
            catch (Exception e)
            {
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                throw e;
            }
        }

        /// <summary>
        /// Deletes the children first, recursively, then clears the node's workflow and deletes the
        /// node, inside a transaction begun here. A node that is not found still commits and
        /// returns true. Any failure, including a child returning false, rolls back and returns
        /// false.
        /// </summary>
        public bool Delete(int ContentID)
        {
            if (ContentID == -1)
                return true;
            try
            {
                EstablishConnection();
                BeginTransaction();
                ContentObject obj = AdxGetByID(ContentID);
                if (obj != null)
                {
                    ContentObject[] children = AdxGetByParentID(obj.PK_ID, ContentObjectSortOrder.RANK, DataSortDirection.ASCENDING);
                    foreach (ContentObject co in children)
                    {
                        // Each recursive Delete begins and ends its own transaction and reports
                        // failure as false, which is turned into an exception here.
                        if (!Delete(co.PK_ID))
                            throw new Exception("Delete failed on content item");
                    }
                    // The workflow clear goes through its own WorkflowEngine and is not given this
                    // transaction.
                    ClearWorkflowFor(ContentID);
                    SqlCommand cmd = CreateSqlCommand("coreCmsDelete");
                    cmd.Parameters.Add(SQLUtility.ParameterIn("@cid", SqlDbType.Int, 4, ContentID));
                    cmd.ExecuteNonQuery();
                }
                EndTransaction(EndTransactionMode.COMMIT);
                ReleaseConnection();
            }
            catch (Exception)
            {
                try
                {
                    EndTransaction(EndTransactionMode.ROLLBACK);
                }
                catch { }
                try
                {
                    ReleaseConnection();
                }
                catch { }
                return false;
            }
            return true;
        }


    }
}
