using System;
using System.Data;
using System.Collections.Generic;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Systems.CMS.TemplateGallery;

namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// A CMS content node (one version of it), as returned by the coreCmsAdx* procedures.
    /// </summary>
    public class ContentObject
    {
        /// <summary>
        /// -1 and "" mark values that are not set or not loaded. PK_ID and VersionNumber stay -1 on
        /// a node built by the first constructor.
        /// </summary>
        private int _PK_ID = -1;
        private int _FK_ParentID = -1;
        private string _FK_STypeID = "";
        private string _NodeTitle = "";
        private string _NodeName = "";
        private string _NodePath = "/";
        private bool _HasEmbargoStart = false;
        private DateTime _PublishStartDT = DateTime.Now;
        private bool _HasEmbargoEnd = false;
        private DateTime _PublishUntilDT = DateTime.Now;
        private ContentExpiryMode _ExpiryActionID = ContentExpiryMode.NOTHING;
        private int _ExpiryActionDataID = -1;
        private string _XMLData = "";
        private ContentObjectStatus _WorkflowStatus = ContentObjectStatus.CHECKEDIN;
        private int _FK_CheckedOutTo = -1;
        private int _VersionNumber = -1;
        private List<int> _DataTaxonomyCategories = new List<int>();

        public int PK_ID
        {
            get { return _PK_ID; }
        }

        public int FK_ParentID
        {
            get { return _FK_ParentID; }
        }

        public string FK_STypeID
        {
            get { return _FK_STypeID; }
        }

        public string NodeTitle
        {
            get { return _NodeTitle; }
            set { _NodeTitle = value; }
        }

        public string NodeName
        {
            get { return _NodeName; }
            set { _NodeName = value; }
        }

        /// <summary>
        /// Path of the parent, e.g. "/home/news/" for node "/home/news/item".
        /// </summary>
        public string NodePath
        {
            get { return _NodePath; }
        }

        public bool HasEmbargoStart
        {
            get { return _HasEmbargoStart; }
            set { _HasEmbargoStart = value; }
        }

        public DateTime PublishStartDT
        {
            get { return _PublishStartDT; }
            set { _PublishStartDT = value; }
        }

        public bool HasEmbargoEnd
        {
            get { return _HasEmbargoEnd; }
            set { _HasEmbargoEnd = value; }
        }

        public DateTime PublishUntilDT
        {
            get { return _PublishUntilDT; }
            set { _PublishUntilDT = value; }
        }

        public ContentExpiryMode ExpiryActionID
        {
            get { return _ExpiryActionID; }
            set { _ExpiryActionID = value; }
        }

        public int ExpiryActionDataID
        {
            get { return _ExpiryActionDataID; }
            set { _ExpiryActionDataID = value; }
        }

        public string XMLData
        {
            get { return _XMLData; }
            set { _XMLData = value; }
        }

        public ContentObjectStatus WorkflowStatus
        {
            get { return _WorkflowStatus; }
        }

        public int FK_CheckedOutTo
        {
            get { return _FK_CheckedOutTo; }
        }

        public int VersionNumber
        {
            get { return _VersionNumber; }
        }

        public List<int> DataTaxonomyCategories
        {
            get { return _DataTaxonomyCategories; }
        }

        public ContentType TypeTemplate
        {
            // Looked up again from FK_STypeID on every access.
            get { return ContentTypes.Types.GetByTypeID(FK_STypeID); }
        }

        /// <summary>
        /// A new node of the given type under ParentID, being edited by OwnerID.
        /// </summary>
        public ContentObject(string TypeCode, int ParentID, int OwnerID)
        {
            _FK_STypeID = TypeCode;
            _FK_ParentID = ParentID;
            _FK_CheckedOutTo = OwnerID;
            // A new node starts checked out to its owner.
            _WorkflowStatus = ContentObjectStatus.CHECKEDOUT;
        }

        public ContentObject(DataRow row)
        {
            // NULL columns fall back to the same defaults as the fields.
            _PK_ID = SQLUtility.DBNull(row["PK_ID"], -1);
            _FK_ParentID = SQLUtility.DBNull(row["FK_ParentID"], -1);
            _FK_STypeID = SQLUtility.DBNull(row["FK_STypeID"], "");
            _NodeTitle = SQLUtility.DBNull(row["NodeTitle"], "");
            _NodeName = SQLUtility.DBNull(row["NodeName"], "");
            _NodePath = SQLUtility.DBNull(row["NodePath"], "/");
            _HasEmbargoStart = SQLUtility.DBNull(row["HasEmbargoStart"], false);
            // A NULL date becomes the time the row is read.
            _PublishStartDT = SQLUtility.DBNull(row["PublishStartDT"], DateTime.Now);
            _HasEmbargoEnd = SQLUtility.DBNull(row["HasEmbargoEnd"], false);
            _PublishUntilDT = SQLUtility.DBNull(row["PublishUntilDT"], DateTime.Now);
            _ExpiryActionID = (ContentExpiryMode)SQLUtility.DBNull(row["ExpiryActionID"], (int)ContentExpiryMode.NOTHING);
            _ExpiryActionDataID = SQLUtility.DBNull(row["ExpiryActionDataID"], -1);
            _XMLData = SQLUtility.DBNull(row["XMLData"], "");
            _WorkflowStatus = (ContentObjectStatus)SQLUtility.DBNull(row["WorkflowStatus"], (int)ContentObjectStatus.CHECKEDIN);
            _FK_CheckedOutTo = SQLUtility.DBNull(row["FK_CheckedOutTo"], -1);
            _VersionNumber = SQLUtility.DBNull(row["VersionNumber"], -1);
            // Categories come as a comma list. For example, "3, 7," gives 3 and 7: blank items are
            // skipped, and int.Parse accepts the surrounding spaces. A non-numeric item throws
            // FormatException.
            foreach (string id in SQLUtility.DBNull(row["DataTaxonomyCategories"], "").Split(','))
            {
                if (id.Trim() != "")
                    _DataTaxonomyCategories.Add(int.Parse(id));
            }
        }

        /// <summary>
        /// Sets NodePath to the path of the parent node ("/" at the top).
        /// </summary>
        public void RecalculatePath()
        {
            // Reads the parent from the store, so FK_ParentID must be set first.
            ContentManager cm = new ContentManager(true);
            ContentObject parent = cm.AdxGetByID(FK_ParentID);
            // When no parent is found, the path stays "/". Otherwise, parent path "/home/" and
            // name "news" give "/home/news/". Only this node's path is changed.
            _NodePath = "/";
            if (parent != null)
                _NodePath = parent.NodePath + parent.NodeName + "/";
        }
    }
}
