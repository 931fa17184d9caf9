namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Whether a ContentManager honours the embargo dates of content.
    /// </summary>
    public enum ContentManagerDateMode
    {
        EMBARGO,
        IGNORE
    }
}
