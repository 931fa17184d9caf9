using System.Collections;

namespace Selsania.Flux.Core.Systems.Security
{
    /// <summary>
    /// This object defines a group of permissions for use with an object on the the 
    /// part of a security system.
    /// </summary>
    public class PermissionGroup
    {
        /// <summary>
        /// Get the group name.
        /// </summary>
        public string GroupName { get { return _GroupName; } }
        /// <summary>
        /// Get the list of permissions under this group.
        /// </summary>
        public Permission[] Permissions { get { return _Permissions.ToArray(typeof(Permission)) as Permission[]; } }

        private string _GroupName="";
        private ArrayList _Permissions = new ArrayList();
        /// <summary>
        /// Load this permission group.
        /// </summary>
        /// <param name="groupname">the group name</param>
        /// <param name="childPermissionItems">the child permissin objects</param>
        public PermissionGroup(string groupname, ArrayList childPermissionItems)
        {
            _GroupName = groupname;
            // The caller's list is kept by reference, not copied, so later changes to it show up
            // in Permissions. Each read of Permissions builds a new array, and ArrayList.ToArray
            // throws InvalidCastException if an item is not a Permission.
            _Permissions = childPermissionItems;
        }
    }
}
