/*
 * Holds the data for picking users to add to a project group within one project, with a Classes
 * string.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class ProjectGroupMembershipPickerModel
    {
        public int GroupId { get; set; }
        public int ProjectId { get; set; }
        public List<SelectListItem> Users { get; set; }
        public string Classes { get; set; }

    }
}
