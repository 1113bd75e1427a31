using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class LanguageManager : BaseManager<Language, LanguageDto, ILanguages, ILanguageCache>
    {
        /// <summary>
        /// Wires this manager to the language repository and to the language cache through the base
        /// manager.
        /// </summary>
        public LanguageManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Languages, cache.Languages)
        {
        
        }


        /// <summary>
        /// Reuses the cache, user context and data context of an existing manager.
        /// </summary>
        public LanguageManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
            
        }

        protected override LanguageDto ConvertInternal(Language entity)
        {
            LanguageDto dto = new LanguageDto(entity);
            
            // Whether or not the entity is null, the same dto is returned, so callers always get a
            // dto back.
            if (entity == null) {
                return dto;
            }

            return dto;
        }

        /// <summary>
        /// Gets all languages which are installed in the /languages folder
        /// </summary>
        /// <returns></returns>
        public List<LanguageDto> GetInstalled()
        {
            List<string> installed = LocalizationHelper.GetInstalledLanguages();
            List<LanguageDto> list = GetAll();
            // A language shows up only if its Code appears in the installed folder list as well as
            // in the stored languages; languages that exist in only one of the two are left out.
            // Folder names are compared ignoring case, as on Windows (the folder here is en-us).
            List<LanguageDto> result = list.Where(c => installed.Contains(c.Code, System.StringComparer.OrdinalIgnoreCase)).ToList();
            
            return result;
        }

        /// <summary>
        /// Get a list of activated languages except certain languages
        /// </summary>
        /// <param name="languageIds">The id's of the languages to exclude</param>
        /// <returns></returns>
        public List<LanguageDto> GetActiveExcept(IEnumerable<int> languageIds)
        {
            var list = GetActive();
            
            // Filters on Entity.Id, so the ids given must be database ids rather than codes; an
            // empty sequence returns every active language.
            return list.Where(l => !languageIds.Contains(l.Entity.Id)).ToList();
        }

        /// <summary>
        /// Get a list of all activated languages
        /// </summary>
        /// <returns></returns>
        public List<LanguageDto> GetActive()
        {
            var list = GetAll();
            
            return list.Where(l => l.Entity.Active).ToList();
        }

        /// <summary>
        /// Get a language dto based on the code of that language.
        /// </summary>
        /// <param name="languageCode">The language code in the format languagecode-culturecode</param>
        /// <returns></returns>
        public LanguageDto Get(string languageCode)
        {
            // The code must contain exactly one '-', as in "en-US"; with no dash codes[1] throws
            // IndexOutOfRangeException, and any part after a second dash is ignored.
            string[] codes = languageCode.Split('-');

            // The comparison is case-sensitive, and Single throws unless exactly one language
            // matches both parts, so a missing or duplicated language raises an exception rather
            // than returning null.
            return Convert(GeminiContext.Languages.FindWhere(l => l.LanguageCode == codes[0] && l.CultureCode == codes[1]).Single());
        }
    }
}
