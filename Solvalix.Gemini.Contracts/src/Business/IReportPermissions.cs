using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Who may see which report.
    /// </summary>
    public interface IReportPermissions : IBusiness<ReportPermission, UserContext>
    {
    }
}
