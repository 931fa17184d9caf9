/*
 * Holds the workflow identifier string for content management.
 */
namespace Selsania.Flux.Core.Systems.CMS
{
    public class Constants
    {
        public const string CMSWorkflowID = "ContentManagement";

    }
}
