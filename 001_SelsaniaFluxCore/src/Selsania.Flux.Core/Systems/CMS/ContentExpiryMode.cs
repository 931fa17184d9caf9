namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// What happens to content when its embargo end date passes (stored as ExpiryActionID).
    /// </summary>
    public enum ContentExpiryMode
    {
        NOTHING = -1,
        DELETE = 0,
        MOVETONODE = 1
    }
}
