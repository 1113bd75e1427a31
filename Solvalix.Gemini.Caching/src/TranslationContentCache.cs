/*
 * Caches TranslationContent entities under "TRANCON_" with the base logic; the GetAll override
 * only forwards to the base, so reads behave exactly as in BaseCache.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class TranslationContentCache : BaseCache<TranslationContent, ITranslationContents>, ITranslationContentCache
    {
        public TranslationContentCache(ICacheManager cacheManager, ITranslationContents business)
            : base(cacheManager, business)
        {

        }

        public override string CacheKey
        {
            get { return "TRANCON_"; }
        }

        public override List<TranslationContent> GetAll()
        {
            return base.GetAll();
        }

    }
}
