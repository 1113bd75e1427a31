/*
 * Presents one time log of a test run, with creator and time type set by the caller. Relative
 * created and revised texts are refreshed on every entity assignment.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class TestRunTimeLogDto : BaseDto
    {
        public string CreatedRelative { get; private set; }

        public string RevisedRelative { get; private set; }

        public string CreatedBy { get; set; }

        public string TimeType { get; set; }

        [JsonProperty("BaseEntity")]
        public new TestRunTimeLog Entity
        {
            get => (TestRunTimeLog)base.Entity;
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        /// <summary>
        /// Assigning Entity here fills both relative texts; CreatedBy starts empty, while TimeType
        /// stays null until it is set.
        /// </summary>
        public TestRunTimeLogDto(TestRunTimeLog entity)
        {
            Entity = entity;
            CreatedBy = string.Empty;
        }

        public TestRunTimeLogDto() : this(new TestRunTimeLog())
        {
        }

        private void SetRelativeDates(TestRunTimeLog entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
            RevisedRelative = entity.Revised.ToRelativeDateStringUtc();
        }
    }
}
