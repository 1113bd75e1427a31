using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Managers {
    public class TranslationContentManager : BaseManager<TranslationContent, TranslationContentDto, ITranslationContents, ITranslationContentCache> {
        public TranslationContentManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.TranslationContents, cache.TranslationContents) {
        }


        public TranslationContentManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext) {
        }

        protected override TranslationContentDto ConvertInternal(TranslationContent entity) {
            TranslationContentDto dto = new TranslationContentDto(entity);

            // Looks up the language in the cache by the entity's LanguageId; if that language is
            // not cached, reading its codes below throws.
            Language language = Cache.Languages.Get(entity.LanguageId);
            // Produces the same "language-culture" form that LanguageManager.Get splits, for
            // example "en" and "US" become "en-US".
            dto.LanguageCode = language.LanguageCode + "-" + language.CultureCode;
            dto.LanguageName = language.Name;

            return dto;
        }

        /// <summary>
        /// Fetch all translations that have the specified key
        /// </summary>
        /// <param name="key">The key to search for</param>
        /// <returns>A sequence of all matching translation content items</returns>
        public IEnumerable<TranslationContentDto> GetAllByKey(string key) {
            // Matches the key exactly and returns the rows for every language that has it.
            return Convert(GeminiContext.TranslationContents.FindWhere(f => f.Key == key));
        }

        /// <summary>
        /// Gets the items that need translation for the specified areas etc.
        /// </summary>
        /// <param name="translatableEntity">The area the translation is being done for i.e. transalte reference translations.</param>
        /// <param name="languageId">The language that is being translated to.</param>
        /// <returns>The list of items that need translation in the language for the area etc.</returns>
        public List<TranslationContentDto> GetForAreaAndLanguage(TranslatableEntities translatableEntity, int languageId) {
            // Queries through MyBusiness, filtered on both the entity type and the language at
            // once.
            return Convert(MyBusiness.FindWhere(t => t.EntityType == translatableEntity && t.LanguageId == languageId));
        }
    }
}
