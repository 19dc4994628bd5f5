/*
 * Pairs a name with an RSPermission value; the constructor writes the name into the inherited Name
 * and the value through the RSPermission property.
 */
using Utility.Enums;

namespace Utility.Model
{
    public class RSPermissionModel : IDModel
    {
        private RSPermission rsPermission;
        public RSPermissionModel(string name, RSPermission _rsPermission)
        {
            this.Name = name;
            this.RSPermission = _rsPermission;
        }

        /// <summary>
        /// The getter and setter do no checks, so the permission can be replaced after
        /// construction.
        /// </summary>
        public RSPermission RSPermission
        {
            get
            {
                return this.rsPermission;
            }
            set
            {
                this.rsPermission = value;
            }
        }
    }
}
