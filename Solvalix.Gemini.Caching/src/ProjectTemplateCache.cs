/*
 * Caches InstalledProjectTemplate entities loaded through IProjectTemplates with the base
 * read-through logic; the "PROJECTTEMPLATE_" prefix puts the full list under
 * "PROJECTTEMPLATE_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class ProjectTemplateCache : BaseCache<InstalledProjectTemplate, IProjectTemplates>, IProjectTemplateCache
    {
        public ProjectTemplateCache(ICacheManager cacheManager, IProjectTemplates business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "PROJECTTEMPLATE_"; }
        }
    }
}
