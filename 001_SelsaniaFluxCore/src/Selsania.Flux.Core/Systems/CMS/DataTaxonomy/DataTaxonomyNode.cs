/*
 * Wraps one taxonomy row as read-only values, turning DBNull columns into -1 or "", and reaches
 * its parent through a tree lookup.
 */
using System.Data;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.CMS.DataTaxonomy
{
    /// <summary>
    /// A category of the data taxonomy tree (FK_ParentID -1 at the top).
    /// </summary>
    public class DataTaxonomyNode
    {
        private int _PK_ID = -1;
        private int _FK_ParentID = -1;
        private string _Name = "";

        public int PK_ID
        {
            get { return _PK_ID; }
        }

        public int FK_ParentID
        {
            get { return _FK_ParentID; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public DataTaxonomyNode Parent
        {
            get
            {
                // A new DataTaxonomyTree is built and queried on every read, so the parent is
                // never cached; a top node asks it for ID -1.
                DataTaxonomyTree tree = new DataTaxonomyTree();
                return tree.GetByID(FK_ParentID);
            }
        }

        public DataTaxonomyNode(DataRow row)
        {
            _PK_ID = SQLUtility.DBNull(row["PK_ID"], -1);
            _FK_ParentID = SQLUtility.DBNull(row["FK_ParentID"], -1);
            _Name = SQLUtility.DBNull(row["Name"], "");
        }
    }
}
