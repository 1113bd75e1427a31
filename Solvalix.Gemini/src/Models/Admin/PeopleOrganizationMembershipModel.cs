/*
 * Pairs an organization with membership rows, each a user DTO coupled with a string; unlike its
 * neighbours it does not derive from BaseAdminModel.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleOrganizationMembershipModel
    {
        public Solvalix.Gemini.Commons.Entity.Security.Organization Organization { get; set; }
        public List<Solvalix.Gemini.Commons.Entity.Pair<UserDto, string>> MembershipData { get; set; }
    }
}
