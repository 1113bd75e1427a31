/*
 * Holds the data for editing one project group: the group itself, the interaction and AD group
 * select lists, and a Classes string.
 */
using Solvalix.Gemini.Commons.Entity.Security;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class PeopleProjectGroupEditModel : BaseAdminModel
    {
        public ProjectGroup Group { get; set; }
        public IEnumerable<SelectListItem> Interactions { get; set; }
        public MultiSelectList ADGroupList { get; set; }
        public string Classes { get; set; }
    }
}
