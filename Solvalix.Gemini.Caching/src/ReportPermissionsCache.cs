/*
 * Caches ReportPermission entities loaded through IReportPermissions with the base read-through
 * logic; the "REPORTPERMISSIONS_" prefix puts the full list under "REPORTPERMISSIONS_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;


namespace Solvalix.Gemini.Caching
{
    public class ReportPermissionsCache : BaseCache<ReportPermission, IReportPermissions>, IReportPermissionsCache
    {
        public ReportPermissionsCache(ICacheManager cacheManager, IReportPermissions business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "REPORTPERMISSIONS_"; }
        }
    }
}
