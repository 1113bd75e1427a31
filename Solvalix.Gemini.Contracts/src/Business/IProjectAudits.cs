/*
 * Declares the project audit contract on IBusiness. It adds a user's audit list, that user's
 * recent project ids, and a visited summary returned as an untyped object.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IProjectAudits : IBusiness<ProjectAudit, UserContext>
    {
        List<ProjectAudit> GetUser(int userId);

        List<int> GetUserRecentProjects(int userId);

        object GetVisitedSummary();
    }
}
