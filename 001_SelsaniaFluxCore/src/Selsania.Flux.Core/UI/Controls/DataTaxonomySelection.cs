using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Selsania.Flux.Core.Systems.CMS;
using Selsania.Flux.Core.Systems.CMS.DataTaxonomy;
using Selsania.Flux.Core.Services.FluxClient;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// Creates a Taxonomy Node Selection tree
    /// </summary>
    public class DataTaxonomySelection : TreeView
    {
        /// <summary>
        /// Sets the root taxonomy node by its path. If the path
        /// cannot be found, the root node id is set to -1.
        /// </summary>
        public string RootTaxonomyNode
        {
            set
            {
                // RootTaxonomyNode has no getter. The path is resolved once, when set, and only
                // the resulting id is kept.
                var dtm = new DataTaxonomyTree();
                var nd = dtm.GetPath(value);
                // -1 is also RootTaxonomyNodeID's default, so an unknown path behaves like no root
                // being set. QuickSave then skips adding root ancestors.
                if (nd == null) RootTaxonomyNodeID = -1;
                else RootTaxonomyNodeID = nd.PK_ID;
            }
        }

        public int RootTaxonomyNodeID
        {
            get
            {
                // The id is kept in ViewState so that it survives postbacks.
                object o = ViewState["rootid"];
                if (o == null) return -1;
                return (int)o;
            }
            set
            {
                ViewState["rootid"] = value;
            }
        }

        protected void LoadClientStyleSheet(string ClientCSS, string UniqueID)
        {
            Page.ClientScript.RegisterClientScriptBlock(
                GetType(),
                UniqueID,
                string.Format("<link rel=\"stylesheet\" href=\"{0}\"/>", ClientHelper.GetFluxClientFile(ClientCSS)));
        }

        /// <summary>
        /// Handles the OnInit event of the DataTaxonomySelection
        /// object
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            LoadClientStyleSheet("DataTaxonomySelection/DTStyle.css", "Selsania.Flux.Core.UI.Controls.DataTaxonomySelection");
            
            ShowCheckBoxes = TreeNodeTypes.All;
            ShowExpandCollapse = true;
            ShowLines = true;
            NodeStyle.CssClass = "TREE_nodestyle";
            SelectedNodeStyle.CssClass = "TREE_nodestyleselected";
        }

        /// <summary>
        /// Handles the OnLoad event, and which point it will 
        /// call <see cref="PopulateTaxonomy"/> to build itself
        /// into a treeview.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A page's Load runs before its child controls' Load. A page that calls
            // PopulateTaxonomy(content) in its own load handler therefore builds the tree with
            // checks, and this call becomes a no-op.
            if (!Page.IsPostBack) PopulateTaxonomy(null);
        }

        /// <summary>
        /// Builds the taxonomy tree from the root taxonomy node,
        /// checking the categories of the content given, if any.
        /// </summary>
        /// <param name="load">When part of an editing operation, this
        /// is the content being edited.  The tree items category ids
        /// will be enabled appropriately.</param>
        public void PopulateTaxonomy(ContentObject load)
        {
            // The tree is built only on the first request. On postback the TreeView keeps its
            // nodes, and the user's checks come back with them. Populated stops a second build
            // when both the page and OnLoad call this.
            if ((!Page.IsPostBack) && (!Populated))
            {
                Populated = true;
                Populate(Nodes, RootTaxonomyNodeID, load);
            }
        }

        /// <summary>
        /// Tracks whether the taxonomy data was already populated.
        /// </summary>
        protected bool Populated = false;

        /// <summary>
        /// Recursive function which adds the taxonomy nodes
        /// beneath the given parent to the tree.
        /// </summary>
        /// <param name="destination">Collection to add the nodes to</param>
        /// <param name="parentid">ID of the parent taxonomy node</param>
        /// <param name="load">Content whose categories are checked</param>
        protected void Populate(TreeNodeCollection destination, int parentid, ContentObject load)
        {

            var dtm = new DataTaxonomyTree();
            var children = dtm.GetForParentID(parentid);
            foreach (DataTaxonomyNode nd in children)
            {
                // One DataTaxonomyTree lookup runs per node, and recursion depth equals the
                // taxonomy depth below the root.
                TreeNode ni = new TreeNode();
                ni.Text = nd.Name;
                ni.Value = nd.PK_ID.ToString();
                // Text clicks do nothing. Selection is made only through the checkboxes.
                ni.SelectAction = TreeNodeSelectAction.None;
                ni.ImageUrl = ClientHelper.GetFluxClientFile("DataTaxonomySelection/icon.gif");
                // The node is added before the ancestor walk below, so ni.Parent is already set.
                // Top-level nodes have no parent, so the walk stops at once.
                destination.Add(ni);

                if ((load != null) && 
                    (load.DataTaxonomyCategories.Contains(nd.PK_ID)))
                {
                    ni.Checked = true;
                    // Every ancestor of a checked node is opened so that the check is visible.
                    // This also reopens ancestors that the else branch closed earlier.
                    TreeNode tp = ni.Parent;
                    while (tp != null)
                    {
                        tp.Expanded = true;
                        tp = tp.Parent;
                    }
                } else {
                    ni.Checked = false;
                    // Root nodes are defaulted to being open
                    if (parentid == RootTaxonomyNodeID) ni.Expanded = true;
                    // The rest default to closed
                    else ni.Expanded = false;
                }
                // Children are built after their parent's Expanded state is set. A checked
                // descendant can therefore still override a closed parent.
                Populate(ni.ChildNodes, nd.PK_ID, load);
            }
        }

        /// <summary>
        /// Performs a quick save of the datataxonomy object
        /// collection into a content object.
        /// </summary>
        /// <param name="Save"></param>
        public void QuickSave(ref ContentObject Save)
        {
            // The list is cleared first, so unchecked categories are dropped. With nothing
            // checked, it ends up empty.
            Save.DataTaxonomyCategories.Clear();
            if ((RootTaxonomyNodeID != -1) && (CheckedNodes.Count > 0))
            {
                // Add the root node and all of its ancestors.
                var dtm = new DataTaxonomyTree();
                // The tree only shows nodes below the root, so the root and its ancestors are
                // added from the data store instead.
                var node = dtm.GetByID(RootTaxonomyNodeID);
                while (node != null)
                {
                    Save.DataTaxonomyCategories.Add(node.PK_ID);
                    node = node.Parent;
                }
            }

            foreach (TreeNode cd in CheckedNodes)
            {
                // Values were written from PK_ID in Populate, so they parse back to ids. An id can
                // be added more than once, for example a parent shared by two checked nodes.
                Save.DataTaxonomyCategories.Add(int.Parse(cd.Value));
                TreeNode ancestor = cd.Parent;
                while (ancestor != null)
                {
                    Save.DataTaxonomyCategories.Add(int.Parse(ancestor.Value));
                    ancestor = ancestor.Parent;
                }
            }
        }
    }

}
