/*
 * Carries one custom field value for display and keeps a relative "created" text in step with
 * whichever entity is assigned. A nested list type finds fields by name or by custom field id.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class CustomFieldDataDto : BaseDto
    {
        public string CreatedRelative { get; private set; }

        public bool ShowInline { get; set; }

        public string Title { get; set; }

        public string Name { get; set; }

        public string FormattedData { get; set; }

        public string Type { get; set; }

        [JsonProperty("BaseEntity")]
        public new AbstractCustomFieldData Entity
        {
            get => (AbstractCustomFieldData)base.Entity;
            // Assigning an entity also recomputes CreatedRelative, so the text follows a swapped
            // entity.
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        /// <summary>
        /// FormattedData and Type start empty rather than null; ShowInline, Title and Name are left
        /// for the caller to fill.
        /// </summary>
        public CustomFieldDataDto(CustomFieldData entity) : base(entity)
        {
            Entity = entity;
            FormattedData = string.Empty;
            Type = string.Empty;
            SetRelativeDates(entity);
        }

        public CustomFieldDataDto() : this(new CustomFieldData())
        {
        }

        private void SetRelativeDates(AbstractCustomFieldData entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }

        public class CustomFieldDataList : List<CustomFieldDataDto>
        {
            public CustomFieldDataList()
            {
            }

            public CustomFieldDataList(int capacity) : base(capacity)
            {
            }

            /// <summary>
            /// Matches names case-insensitively under the invariant culture; Find returns the first
            /// match, or null when none matches.
            /// </summary>
            public CustomFieldDataDto this[string name] => Find(c => string.Compare(c.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);

            /// <summary>
            /// Returns the first entry whose entity has this custom field id, or null.
            /// </summary>
            public CustomFieldDataDto Get(int customFieldId)
            {
                return Find(c => c.Entity.CustomFieldId == customFieldId);
            }
        }
    }
}
