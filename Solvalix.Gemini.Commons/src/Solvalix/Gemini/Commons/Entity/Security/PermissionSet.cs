/*
 * A named set of PermissionRole entries held in the protected Roles_Persist list. Roles, AddRole
 * and RemoveRoles all work on that same list object, while GetRoles hands out a copy.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [global::System.Xml.Serialization.XmlInclude(typeof(PermissionSet))]
    [Serializable]
    public class PermissionSet : Solvalix.Foundation.Commons.Entity.BaseEntity 
    {
        public string Name { get; set; }

        public string Description { get; set; }

        protected IList<PermissionRole> Roles_Persist { get; set; }

        /// <summary>
        /// Setting Roles replaces the stored list object itself. Setting it to null makes AddRole,
        /// RemoveRoles and GetRoles throw.
        /// </summary>
        public IList<PermissionRole> Roles { get { return Roles_Persist; } set { Roles_Persist = value; } }

        public List<PermissionRole> GetRoles()
        {
            // Callers may add to or remove from the returned list without changing the set, but
            // the role objects inside it are shared.
            return new List<PermissionRole>(Roles_Persist);
        }

        public void RemoveRoles()
        {
            Roles_Persist.Clear();
        }


        public void AddRole(PermissionRole role)
        {
            Roles_Persist.Add(role);
        }
        
        public PermissionSet()
        {
            Name = string.Empty;
            Description = string.Empty;
            Roles_Persist = new List<PermissionRole>();
            
        }
        public override bool IsValidForCreate()
        {
            return true;
        }
        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
