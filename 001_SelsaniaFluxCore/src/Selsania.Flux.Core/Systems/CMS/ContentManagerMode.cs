namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Whether a ContentManager works on the live or on the versioned (working) content.
    /// </summary>
    public enum ContentManagerMode
    {
        LIVE,
        VERSIONED
    }
}
