/*
 * Holds one project group and the projects shown for it on the members page. Each project entry
 * carries its Id, Name and Summary.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleProjectGroupMembersModel : BaseAdminModel
    {
        public ProjectGroup Group { get; set; }
        public List<ProjectGroupMembershipModel> Projects { get; set; }

        /// <summary>
        /// One row of the Projects list: a project's Id, Name and Summary.
        /// </summary>
        public class ProjectGroupMembershipModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Summary { get; set; }
        }
    }
}
