/*
 * Loads the asset filters registered as children of an addin tree node and caches them on this
 * instance, so the filter objects are built once per instance.
 */
using Selsania.Flux.Core.Extensions;

namespace Selsania.Flux.Core.Systems.Asset
{
    public class AssetFilters
    {
        /// <summary>
        /// Grabs all filters that are registered on /Flux/Asset/Filters/*
        /// </summary>
        public AssetFilter[] GetAllFilters()
        {
            if (_AllFilterCache != null)
                return _AllFilterCache;
            AddinTreeNode node = AddinTree.Tree.GetTreeNodeNoThrow("/Flux/Asset/Filters/");
            // A missing node returns a fresh empty array and leaves the cache null, so later calls
            // look the node up again.
            if (node == null)
                return new AssetFilter[0];
            _AllFilterCache = node.BuildChildItems(null).ToArray(typeof(AssetFilter)) as AssetFilter[];
            return _AllFilterCache;
        }

        private AssetFilter[] _AllFilterCache = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public AssetFilters()
        {
        }


    }
}
