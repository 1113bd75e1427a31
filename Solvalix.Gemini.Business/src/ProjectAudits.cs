/*
 * Reads project audit records through IProjectAuditRepository: the records for one user, that
 * user's recent project ids, and a summary of visits.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System.Collections.Generic;

    public class ProjectAudits : BaseBusiness<ProjectAudit, IProjectAuditRepository, UserContext>, IProjectAudits
    {
        public ProjectAudits(IProjectAuditRepository repository, UserContext userContext)
            : base(repository, userContext)
        {
        }

        public List<ProjectAudit> GetUser(int userId)
        {
            return Repository.GetUser(userId);
        }

        /// <summary>
        /// Returns only project ids, not the audit entities.
        /// </summary>
        public List<int> GetUserRecentProjects(int userId)
        {
            return Repository.GetUserRecentProjects(userId);
        }

        public object GetVisitedSummary()
        {
            // The summary comes back typed as object, so callers must know the shape the
            // repository produces.
            return Repository.GetVisitedSummary();
        }
    }
}
