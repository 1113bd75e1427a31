/*
 * Carries one project label and the project options the label editor offers for selection.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class ProjectsLabelsEditModel : BaseAdminModel
    {
        public ProjectLabelDto Label { get; set; }
        public IEnumerable<SelectListItem> Projects { get; set; }
    }
}
