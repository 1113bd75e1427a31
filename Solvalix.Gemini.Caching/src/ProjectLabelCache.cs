/*
 * Caches ProjectLabel entities loaded through IProjectLabels with the base read-through logic; the
 * "PROJECTLABEL_" prefix puts the full list under "PROJECTLABEL_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class ProjectLabelCache : BaseCache<ProjectLabel, IProjectLabels>, IProjectLabelCache
    {
        public ProjectLabelCache(ICacheManager cacheManager, IProjectLabels business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "PROJECTLABEL_"; }
        }
    }
}
