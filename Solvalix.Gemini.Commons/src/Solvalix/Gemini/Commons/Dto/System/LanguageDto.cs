/*
 * Wraps a language entity and builds its code and display label from the entity's fields.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.System;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto.System
{
    public class LanguageDto : BaseDto
    {
        [JsonProperty("BaseEntity")]
        public new Language Entity { get => (Language)base.Entity; set => base.Entity = value; }

        public LanguageDto(Language entity) : base(entity)
        {

        }

        /// <summary>
        /// Joins the two codes with a hyphen; for example, "en" and "GB" give "en-GB".
        /// </summary>
        public string Code => Entity.LanguageCode + "-" + Entity.CultureCode;

        /// <summary>
        /// With a non-blank language code this gives "Name (code)", such as "English (en-GB)";
        /// otherwise it gives the bare name.
        /// </summary>
        public string Display => !string.IsNullOrWhiteSpace(Entity.LanguageCode) ? string.Format("{0} ({1})", Entity.Name, Code) : Entity.Name;

        public bool PreInstalled => Entity.PreInstalled;
    }
}
