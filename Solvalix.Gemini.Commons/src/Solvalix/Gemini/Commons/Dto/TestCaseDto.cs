/*
 * Presents a test case built on an issue DTO, with a project, its test custom fields, and creator,
 * resource and type text set by the caller.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System;

namespace Solvalix.Gemini.Commons.Dto
{
    public class TestCaseDto : BaseDto
    {
        public string CreatedRelative { get; private set; }

        public string RevisedRelative { get; private set; }

        public string CreatedBy { get; set; }

        public string Resource { get; set; }

        public string Type { get; set; }

        public new Project Project { get; set; }

        public TestCustomFieldDataDto.TestCustomFieldDataList CustomFields { get; set; }

        /// <summary>
        /// Hides the base Entity with a separate auto-property of type IssueDto, so this value is
        /// stored here and not in base.Entity.
        /// </summary>
        [JsonProperty("BaseEntity")]
        public new IssueDto Entity { get; set; }

        /// <summary>
        /// Nullable, so a test case can carry no pass or fail result.
        /// </summary>
        public bool? HasPassed { get; set; }

        public TestCaseDto(IssueDto entity)
        {
            Entity = entity;
            Project = new Project();
            CustomFields = new TestCustomFieldDataDto.TestCustomFieldDataList();
            CreatedBy = string.Empty;
            Type = string.Empty;
            Resource = string.Empty;
        }

        public TestCaseDto() : this(new IssueDto())
        {
        }
    }
}
