/*
 * Admin view model for editing one organization. It adds the organization entity, a multi-select
 * list of members and a Classes string for the view to what BaseAdminModel carries.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleOrganizationEditModel :BaseAdminModel
    {
        public Solvalix.Gemini.Commons.Entity.Security.Organization Organization { get; set; }
        public MultiSelectList Members { get; set; }
        public string Classes { get; set; }
    }
}
