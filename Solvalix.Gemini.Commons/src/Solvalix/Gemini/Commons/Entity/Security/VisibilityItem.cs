/*
 * Holds a member type and a member id as a plain serializable class. Unlike the entities beside
 * it, it has no base class and no validity checks.
 */
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [global::System.Xml.Serialization.XmlInclude(typeof(VisibilityItem))]
    [Serializable]
    public class VisibilityItem
    {
        public MemberType MemberType { get; set; }
        /// <summary>
        /// A zero id is the constructor default, so it cannot be told apart from an unset member.
        /// </summary>
        public int MemberId { get; set; }

        public VisibilityItem()
        {
            // Defaults to a project-group member with id 0, matching PermissionRole's defaults.
            this.MemberType = MemberType.ProjectGroup;
            MemberId = 0;
        }

    }
}
