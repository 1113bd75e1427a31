using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    /// <summary>
    /// Projects, cached under "PROJECT_All" or "PROJECT_" plus the id, and found by id or by code.
    /// </summary>
    public class ProjectCache : BaseCache<Project, IProjects>, IProjectCache
    {
        public ProjectCache(ICacheManager cacheManager, IProjects business)
            : base(cacheManager, business)
        {

        }

        public override string CacheKey
        {
            get { return "PROJECT_"; }
        }

        /// <summary>
        /// The cached project whose code is projectCode (an exact match, as the repository does), or null
        /// </summary>
        public Project Get(string projectCode)
        {
            return Find(p => p.Code == projectCode);
        }
    }
}
