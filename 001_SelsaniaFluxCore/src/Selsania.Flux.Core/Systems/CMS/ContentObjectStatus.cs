namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Workflow state of the working version of a content node (stored as int column WorkflowStatus).
    /// </summary>
    public enum ContentObjectStatus
    {
        CHECKEDIN = 0,
        CHECKEDOUT = 1,
        AWAITINGAPPROVAL = 2,
        PUBLISHED = 3
    }
}
