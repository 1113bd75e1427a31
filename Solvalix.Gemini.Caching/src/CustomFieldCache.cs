/*
 * Caches CustomField entities under the "CUST_" prefix and adds a lookup by template on top of the
 * base full-list read.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class CustomFieldCache : BaseCache<CustomField, ICustomFields>, ICustomFieldCache
    {
        public CustomFieldCache(ICacheManager cacheManager, ICustomFields business)
            : base(cacheManager, business)
        {
        }

        /// <summary>
        /// A template id of 0 means no filter and returns every field; templateId 5 returns only
        /// fields whose TemplateId is 5, possibly an empty list.
        /// </summary>
        public List<CustomField> GetByTemplate(int templateId)
        {
            if (templateId == 0)
                return GetAll();

            return FindAll(c => c.TemplateId == templateId);            
        }

        public override string CacheKey
        {
            get { return "CUST_"; }
        }
    }
}
