/*
 * Caches TemplatedContent entities under "TC_" with the base logic and adds a GetAll overload that
 * filters the full list by associated area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class TemplatedContentCache : BaseCache<TemplatedContent, ITemplatedContent>, ITemplateContentCache
    {
        public TemplatedContentCache(ICacheManager cacheManager, ITemplatedContent business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "TC_"; }
        }

        /// <summary>
        /// With no areas it returns the whole list; given two areas it returns the items whose
        /// AssociatedArea is either of them. A call written GetAll() binds to the inherited
        /// parameterless method instead, and that also returns the full list.
        /// </summary>
        public List<TemplatedContent> GetAll(params ETemplateAssociatedAreas[] type)
        {
            var items = base.GetAll();

            if (type.Length == 0)
                return items;

            return items.FindAll(a => type.Contains(a.AssociatedArea));
        }
    }
}
