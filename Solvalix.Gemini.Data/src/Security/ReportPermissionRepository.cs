/*
 * Provides report permission storage entirely through the generic repository base. The only
 * override leaves related-entity eviction empty.
 */
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.NHibernateExtensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Security
{
    public class ReportPermissionRepository : Repository<ReportPermission, UserContext>, IReportPermissionRepository
    {
        protected override void EvictRelated(ReportPermission entity) { }
    }
}
