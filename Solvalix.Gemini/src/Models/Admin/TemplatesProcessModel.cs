/*
 * Holds a template's issue types for the process admin page; the constructor starts the list
 * empty, so it isn't null.
 */
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    using System.Collections.Generic;
    using System.Web.Mvc;

    public class TemplatesProcessModel : TemplatesBaseModel
    {
        public List<IssueTypeDto> Types { get; set; }

        public TemplatesProcessModel() : base()
        {
            Types = new List<IssueTypeDto>();
        }
    }
}
