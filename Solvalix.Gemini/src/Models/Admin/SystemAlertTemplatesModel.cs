/*
 * View models for the alert-template admin screens: a list model whose Templates starts as an
 * empty list, and an edit model that carries one template plus the project, type and language
 * choices for its dropdowns.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemAlertTemplatesModel : BaseAdminModel
    {
        public List<AlertTemplateDto> Templates { get; set; }

        public SystemAlertTemplatesModel()
        {
            Templates = new List<AlertTemplateDto>();
        }
    }

    public class SystemAlertTemplatesEditModel : BaseAdminModel
    {
        public AlertTemplateDto  Template { get; set; }
        public IEnumerable<SelectListItem> Projects { get; set; }
        public IEnumerable<SelectListItem> Types { get; set; }
        public IEnumerable<SelectListItem> Languages { get; set; }
    }
}
