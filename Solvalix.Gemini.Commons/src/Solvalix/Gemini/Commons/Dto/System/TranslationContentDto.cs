/*
 * Wraps one translation content entity together with the code and name of its language, which the
 * caller fills in because the constructor only passes the entity to the base.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.System;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto.System
{
    public class TranslationContentDto : BaseDto
    {
        [JsonProperty("BaseEntity")]
        public new TranslationContent Entity { get => (TranslationContent)base.Entity; set => base.Entity = value; }
        public string LanguageCode { get; set; }

        public string LanguageName { get; set; }

        public TranslationContentDto(TranslationContent entity) : base(entity)
        {

        }
    }
}
