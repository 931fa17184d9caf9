namespace Selsania.Flux.Core.Systems.Security
{
    /// <summary>
    /// A single permission of a PermissionGroup, identified by the code that groups are granted
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Get the permission code.
        /// </summary>
        public string Code { get { return _Code; } }

        private string _Code = "";

        public Permission(string code)
        {
            _Code = code;
        }
    }
}
