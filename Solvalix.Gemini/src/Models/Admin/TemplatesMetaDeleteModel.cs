/*
 * Carries what the delete dialog shows: the item's label and id, its kind, and other items to
 * reassign to.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using System.Collections.Generic;
    using System.Web.Mvc;
    public class TemplatesMetaDeleteModel : TemplatesBaseModel
    {
        public string Label { get; set; }

        public IEnumerable<SelectListItem> Replacements { get; set; }

        public string ObjectName { get; set; }

        public int Id { get; set; }
    }
}
