/*
 * Wraps an AlertTemplate with its associated projects text and a language.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Dto
{
    public class AlertTemplateDto : BaseDto
    {
        public string AssociatedProjects { get; set; }

        /// <summary>
        /// Hides the base Entity with a typed cast, serialized under the JSON name "BaseEntity".
        /// Reading it throws InvalidCastException if the base holds another entity type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new AlertTemplate Entity
        {
            get
            {
                return (AlertTemplate) base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public LanguageDto Language { get; set; }

        public AlertTemplateDto(AlertTemplate entity) : base(entity)
        {
        }
    }
}
