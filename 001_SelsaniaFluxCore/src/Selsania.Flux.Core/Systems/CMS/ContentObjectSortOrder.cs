namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Sort columns of content lists; the name is sent as @SortExpression.
    /// </summary>
    public enum ContentObjectSortOrder
    {
        RANK
    }
}
