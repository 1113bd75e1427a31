/*
 * Declares project reads by code and for active projects, plus per-project issue sequences.
 * Sequences can be read by nullable project id, saved, and deleted by sequence id or by project.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IProjectRepository : IRepository<Project, UserContext>
	{ 
		Project Get(string code);
		List<Project> GetActive();
		ProjectIssueSequence GetProjectIssueSequence(int? projectId);
		/// <summary>
		/// Returns a ProjectIssueSequence, so callers can take the stored sequence from the result.
		/// </summary>
		ProjectIssueSequence SaveProjectIssueSequence(ProjectIssueSequence sequence);
		void DeleteProjectIssueSequence(int id);
		void DeleteProjectIssueSequenceByProject(int? projectId);
	}      
}
