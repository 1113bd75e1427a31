/*
 * Serializable record that places a user in a project group, with an optional project id. Both
 * validity checks return true, so every membership passes whatever its ids are.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [Serializable]
    [XmlInclude(typeof(ProjectGroupMembership))]
    public class ProjectGroupMembership : BaseEntity
    {
        public Int32 ProjectGroupId { get; set; }
        public Int32? ProjectId { get; set; }
        public Int32 UserId { get; set; }

        public ProjectGroupMembership()
        {            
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
