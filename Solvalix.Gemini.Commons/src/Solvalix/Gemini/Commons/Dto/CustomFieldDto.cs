/*
 * Wraps a custom field entity for transfer and adds translated label, description and tooltip
 * text. The entity is stored in the base DTO and serialized under the JSON name BaseEntity. An
 * instance can be made from an existing entity, copied from another DTO, or started from a new
 * empty entity.
 */
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class CustomFieldDto : Solvalix.Foundation.Commons.Dto.BaseDto
    {
        [JsonProperty("BaseEntity")]
        public new Entity.CustomField Entity
        {
            get
            {
                // The cast throws InvalidCastException if the base holds an entity of another
                // type.
                return (Entity.CustomField)base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public string TranslatedLabel { get; set; }
        public string TranslatedDescription { get; set; }
        public string TranslatedTooltip { get; set; }

        /// <summary>
        /// Offered on the item create screen: every field but those used in tests only.
        /// </summary>
        [JsonIgnore]
        public bool ShowOnCreate
        {
            get { return Entity.UsedIn != Gemini.Commons.Entity.CustomField.UsedInType.Tests; }
        }

        public CustomFieldDto(Entity.CustomField CustomField)
        {
            this.Entity = CustomField;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public CustomFieldDto(CustomFieldDto customField)
        {
            // A new entity is built from the source's entity, so the copy does not share that
            // entity instance with the source.
            this.Entity = new Entity.CustomField(customField.Entity);
            TranslatedLabel = customField.TranslatedLabel;
            TranslatedDescription = customField.TranslatedDescription;
            TranslatedTooltip = customField.TranslatedTooltip;
        }

        public CustomFieldDto()
        {
            this.Entity = new Entity.CustomField();
        }
    }
}
