/*
 * Business layer for projects that forwards each call to the project repository, covering lookup
 * by code, the list of active projects, and reading, saving and deleting a project's issue
 * sequence by sequence id or by project id.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
	public class Projects : BaseBusiness<Project, IProjectRepository, UserContext>, IProjects
	{
		public Projects(IProjectRepository repository, UserContext userContext)
			: base(repository, userContext) { }

		public Project Get(string code)
		{
			return Repository.Get(code);
		}

		public List<Project> GetActive()
		{
			return Repository.GetActive();
		}

		/// <summary>
		/// The nullable project id is passed to the repository unchanged; this class gives null no
		/// special handling.
		/// </summary>
		public ProjectIssueSequence GetProjectIssueSequence(int? projectId)
		{
			return Repository.GetProjectIssueSequence(projectId);
		}

		public ProjectIssueSequence SaveProjectIssueSequence(ProjectIssueSequence sequence)
		{
			return Repository.SaveProjectIssueSequence(sequence);
		}

		public void DeleteProjectIssueSequence(int id)
		{
			Repository.DeleteProjectIssueSequence(id);
		}

		/// <summary>
		/// Deletes by project id, whereas DeleteProjectIssueSequence above deletes by the
		/// sequence's own id.
		/// </summary>
		public void DeleteProjectIssueSequenceByProject(int? projectId)
		{
            Repository.DeleteProjectIssueSequenceByProject(projectId);
		}
	}
}
