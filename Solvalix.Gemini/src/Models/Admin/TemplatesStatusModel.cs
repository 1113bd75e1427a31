/*
 * Holds the issue statuses for a template screen and starts with an empty list, so Status is never
 * null.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesStatusModel : TemplatesBaseModel
    {
        public List<IssueStatusDto> Status { get; set; }

        public TemplatesStatusModel()
        {
            Status = new List<IssueStatusDto>();
        }
    }
}
