/*
 * Holds the project groups listed on the admin page.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleProjectGroupsModel : BaseAdminModel
    {
        public List<ProjectGroup> Groups { get; set; }
    }
}
