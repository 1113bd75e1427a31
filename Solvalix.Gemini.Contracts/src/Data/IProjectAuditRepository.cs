/*
 * Declares project audit reads per user: the raw entries, the ids of recent projects, and a
 * visited summary returned as an untyped object.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IProjectAuditRepository : IRepository<ProjectAudit, UserContext>
	{
		List<ProjectAudit> GetUser(int userId);
		List<int> GetUserRecentProjects(int userId);
		object GetVisitedSummary();
	}
}
