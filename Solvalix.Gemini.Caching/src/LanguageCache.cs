/*
 * Caches Language entities from ILanguages with the base read-through logic; the "LANG_" prefix
 * means Get, Find and GetAll all work from the list stored under "LANG_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class LanguageCache : BaseCache<Language, ILanguages>, ILanguageCache
    {
        public LanguageCache(ICacheManager cacheManager, ILanguages business): base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "LANG_"; }
        }
    }
}
