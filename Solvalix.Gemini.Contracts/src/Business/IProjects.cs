/*
 * Declares the project contract on IBusiness. It adds lookup by code string, the active project
 * list, and get, save and delete for project issue sequences.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IProjects : IBusiness<Project, UserContext>
    {
        Project Get(string code);

        List<Project> GetActive();

        /// <summary>
        /// projectId is nullable here and in the delete-by-project method, while deletion by
        /// sequence id takes a plain int.
        /// </summary>
        ProjectIssueSequence GetProjectIssueSequence(int? projectId);

        ProjectIssueSequence SaveProjectIssueSequence(ProjectIssueSequence sequence);

        void DeleteProjectIssueSequence(int id);

        void DeleteProjectIssueSequenceByProject(int? projectId);

    }
}
