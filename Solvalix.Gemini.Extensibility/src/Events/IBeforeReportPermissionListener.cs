/*
 * Declares three hooks named for report permission creation, update and deletion, each mapping
 * ReportPermissionEventArgs to a ReportPermission security entity.
 */
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeReportPermissionListener : IGeminiListener
    {
        ReportPermission BeforeReportPermissionCreated(ReportPermissionEventArgs args);

        ReportPermission BeforeReportPermissionUpdated(ReportPermissionEventArgs args);

        ReportPermission BeforeReportPermissionDeleted(ReportPermissionEventArgs args);
    }
}
