/*
 * TranslationItemModel pairs an entity with a translation key, both given at construction.
 * TranslationsModel carries the translation contents, a language select list and a key.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Dto.System;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models
{
    public class TranslationItemModel
    {
        public BaseEntity Entity { get; set; }

        public string TranslationKey { get; set; }

        public TranslationItemModel(BaseEntity entity, string translationKey)
        {
            Entity = entity;
            TranslationKey = translationKey;
        }
    }

    public class TranslationsModel
    {
        /// <summary>
        /// Not initialised, so it is null until assigned, as are Languages and TranslationKey.
        /// </summary>
        public IList<TranslationContentDto> TranslationContentDtos { get; set; }

        public IEnumerable<SelectListItem> Languages { get; set; }

        public string TranslationKey { get; set; }

    }
}
