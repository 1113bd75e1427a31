/*
 * Admin view model listing an organization's users, each reduced by the nested
 * OrganizationMembershipModel to an id, a name and a summary string for display.
 */
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleOrganizationMembersModel : BaseAdminModel
    {
        public Solvalix.Gemini.Commons.Entity.Security.Organization Organization { get; set; }

        /// <summary>
        /// No constructor creates this list, so it stays null until a builder assigns it.
        /// </summary>
        public List<OrganizationMembershipModel> Users { get; set; }


        public class OrganizationMembershipModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Summary { get; set; }
        }
    }
}
