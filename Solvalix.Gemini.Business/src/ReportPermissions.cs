/*
 * Exposes ReportPermission records through the shared BaseBusiness layer; the constructor hands
 * the repository and user context to the base, and nothing else is added.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
    public class ReportPermissions : BaseBusiness<ReportPermission, IReportPermissionRepository, UserContext>, IReportPermissions
    {
        public ReportPermissions(IReportPermissionRepository repository, UserContext userContext)
            : base(repository, userContext)
        { }
    }
}
