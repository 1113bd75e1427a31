/*
 * Presents a test run with its project, custom fields, logged time and test cases, and keeps
 * relative created and revised texts in step with the entity. Summary and id are exposed as a text
 * and value pair for binding.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class TestRunDto : BaseDto
    {
        public string CreatedRelative { get; private set; }

        public string RevisedRelative { get; private set; }

        public string CreatedBy { get; set; }

        public new Project Project { get; set; }

        public TestCustomFieldDataDto.TestCustomFieldDataList CustomFields { get; set; }

        public List<TestRunTimeLogDto> TimeLogged { get; set; }

        [JsonProperty("BaseEntity")]
        public new TestRun Entity
        {
            get => (TestRun)base.Entity;
            // Each assignment recomputes both relative texts, so the constructor's assignment
            // fills them too.
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        public List<TestCase> TestCases { get; set; }

        /// <summary>
        /// Text shown for the run; BindingValue is its id as a string, so 42 becomes "42".
        /// </summary>
        public string BindingText => Entity.Summary;

        public string BindingValue => Entity.Id.ToString();

        /// <summary>
        /// CustomFields, TimeLogged, TestCases and CreatedBy all start non-null and empty, and the
        /// project is a new empty one.
        /// </summary>
        public TestRunDto(TestRun entity)
        {
            Entity = entity;
            Project = new Project();
            CustomFields = new TestCustomFieldDataDto.TestCustomFieldDataList();
            CreatedBy = string.Empty;
            TimeLogged = new List<TestRunTimeLogDto>();
            TestCases = new List<TestCase>();
        }

        public TestRunDto() : this(new TestRun())
        {
        }

        private void SetRelativeDates(TestRun entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
            RevisedRelative = entity.Revised.ToRelativeDateStringUtc();
        }
    }
}
