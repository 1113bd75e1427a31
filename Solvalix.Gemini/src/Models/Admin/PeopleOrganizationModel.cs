/*
 * Holds the organization list that the admin screen renders, as a settable list on a
 * BaseAdminModel subclass; nothing here fills or checks it.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// List model for the organizations admin screen.
    /// </summary>
    public class PeopleOrganizationModel : BaseAdminModel
    {
        public List<Organization> Organizations { get; set; }
    }
}
