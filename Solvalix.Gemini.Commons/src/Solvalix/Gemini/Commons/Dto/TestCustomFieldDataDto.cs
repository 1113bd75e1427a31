/*
 * Carries one test custom field value with a relative "created" text that is recomputed whenever
 * the entity is assigned. A nested list type finds fields by name.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class TestCustomFieldDataDto : BaseDto
    {
        public string CreatedRelative { get; private set; }

        public bool ShowInline { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        public string FormattedData { get; set; }

        [JsonProperty("BaseEntity")]
        public new TestCustomFieldData Entity
        {
            get => (TestCustomFieldData)base.Entity;
            // Assigning recomputes CreatedRelative from the new entity's Created time.
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        /// <summary>
        /// FormattedData starts empty; ShowInline, Title and Name are left to the caller.
        /// </summary>
        public TestCustomFieldDataDto(TestCustomFieldData entity) : base(entity)
        {
            Entity = entity;
            FormattedData = string.Empty;
            SetRelativeDates(entity);
        }

        public TestCustomFieldDataDto() : this(new TestCustomFieldData())
        {
        }

        private void SetRelativeDates(TestCustomFieldData entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }

        public class TestCustomFieldDataList : List<TestCustomFieldDataDto>
        {
            public TestCustomFieldDataList()
            {
            }

            public TestCustomFieldDataList(int capacity) : base(capacity)
            {
            }

            /// <summary>
            /// Matches names ignoring case under the current culture, unlike the invariant-culture
            /// match in CustomFieldDataList; returns the first match, or null.
            /// </summary>
            public TestCustomFieldDataDto this[string name] => Find(c => string.Compare(c.Name, name, ignoreCase: true) == 0);
        }
    }
}
