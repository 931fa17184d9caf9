namespace Selsania.Flux.Core.Systems.Security
{
    /// <summary>
    /// A single permission of a PermissionGroup
    /// </summary>
    public class Permission
    {
    }
}
