/*
 * Ties a permission set id to one member, given as a member kind plus an id, with an integer role.
 */
using System;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [global::System.Xml.Serialization.XmlInclude(typeof(PermissionRole))]
    [Serializable]
    public class PermissionRole : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public int PermissionSetId { get; set; }

        public int Role { get; set; }

        public MemberType MemberType { get; set; }

        public int MemberId { get; set; }

        public PermissionRole()
        {
            Role = 0;
            // The right-hand MemberType names the enum type, because C# resolves a member whose
            // name matches its type either way. New roles default to a project group member with
            // id 0 and role 0.
            this.MemberType = MemberType.ProjectGroup;
            MemberId = 0;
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
