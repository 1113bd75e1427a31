using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IReportPermissionRepository Basic Repository Definition
    /// </summary>
    public interface IReportPermissionRepository : IRepository<ReportPermission, UserContext>
    {
    }
}
