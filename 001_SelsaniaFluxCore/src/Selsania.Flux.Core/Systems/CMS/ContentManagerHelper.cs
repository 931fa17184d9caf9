/*
 * Resolves a content node ID to its title for display. It returns "Nothing Selected" for -1 and
 * "Invalid Selection" when AdxGetByID finds nothing.
 */
using Selsania.Flux.Core;
using Selsania.Flux.Core.Collections;
using Selsania.Flux.Core.Systems;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.CMS
{
    public class ContentManagerHelper
    {
        public string GetNodeTitle(int NodeID)
        {
            if (NodeID == -1) return "Nothing Selected";
            // Each call creates a new ContentManager.
            ContentManager cm = new ContentManager();
            ContentObject o = cm.AdxGetByID(NodeID);
            if (o == null) return "Invalid Selection"; 
            return o.NodeTitle;
        }
    }

}
