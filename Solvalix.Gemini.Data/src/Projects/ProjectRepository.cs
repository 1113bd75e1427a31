/*
 * Stores and queries projects through NHibernate, and deletes a project together with the rows
 * that refer to it. ProjectRepository extends the generic Project repository: its list methods
 * sort by name, and lookup by code returns a single match. Deleting by id runs five SQL deletes at
 * once, then queues HQL and SQL statements and runs them in order, so dependent rows go before the
 * issues, versions, components and finally the project row. A second repository over
 * ProjectIssueSequence handles issue sequences, where a null project id, or 0 on input, means the
 * sequence row not tied to any project.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Projects
{
    public class ProjectRepository : Repository<Project, UserContext>,IProjectRepository
    {

        /// <summary>
        /// Separate repository for sequence rows, created once in the constructor and used by every
        /// sequence method below.
        /// </summary>
        RepositoryImpl<ProjectIssueSequence, UserContext> _projectIssueSequence;

        public ProjectRepository()
        {
            _projectIssueSequence =  new RepositoryImpl<ProjectIssueSequence, UserContext>();
        }

        /// <summary>
        /// Overridden so the full list comes back sorted ascending by the Name property.
        /// </summary>
        public override List<Project> GetAll()
        {
            return FindAll(Order.Asc("Name"));
        }

        /// <summary>
        /// Same ordering as GetAll, keeping only projects whose Archived flag is false.
        /// </summary>
        public List<Project> GetActive()
        {
            return FindAll(Order.Asc("Name"), Restrictions.Eq("Archived", false));
        }

        /// <summary>
        /// Matches on the Code property and returns one project through FindOne.
        /// </summary>
        public Project Get(string code)
        {
            return FindOne(Restrictions.Eq("Code", code));
        }

        /// <summary>
        /// The order of the statements is what lets this work: rows that point at issues, versions,
        /// components or the project are removed before the rows they point at. No transaction is
        /// opened here, so if a statement throws, the ones before it have already run unless the
        /// caller's session supplies one.
        /// </summary>
        public override void Delete(int id)
        {
            var session = Session;
            // Despite its name this list is run first-in, first-out by the loop at the end, so the
            // order of Add calls is the order of execution.
            var queryStack = new List<IQuery>();

            // custom field instance values
            var customFieldInstanceValue = session.CreateSQLQuery("DELETE from gemini_projectversionattributevalues WHERE projectid=:projectid");
            // The five raw SQL deletes up to the appointments run immediately, before anything in
            // the queue.
            customFieldInstanceValue.SetInt32("projectid", id);
            customFieldInstanceValue.ExecuteUpdate();

            var customFieldInstance = session.CreateSQLQuery("DELETE from gemini_projectversionattributes WHERE projectid=:projectid");
            customFieldInstance.SetInt32("projectid", id);
            customFieldInstance.ExecuteUpdate();

            // Milestones are found through the project's versions, so this must run before the
            // Version rows are deleted later in the queue.
            var milestone = session.CreateSQLQuery("DELETE from gemini_versionmilestone WHERE versionid in (SELECT versionid FROM gemini_versions WHERE projectid=:projectid) ");
            milestone.SetInt32("projectid", id);
            milestone.ExecuteUpdate();

            var customField = session.CreateSQLQuery("DELETE from gemini_projectattributes WHERE projectId=:projectid");
            customField.SetInt32("projectid", id);
            customField.ExecuteUpdate();

            var appointment = session.CreateSQLQuery("DELETE from gemini_appointments WHERE projectid=:projectid");
            appointment.SetInt32("projectid", id);
            appointment.ExecuteUpdate();

            // Testing Related
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestHistory WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestAttachmentCustomFieldData WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestRunTimeLog WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestAttachment WHERE ProjectId=:projectid").SetInt32("projectid", id));
            // Run steps are found through TestRun, so this has to come before the TestRun delete
            // three statements below.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestRunStep WHERE TestRunId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.TestRun WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestRunCase WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestRun WHERE ProjectId=:projectid").SetInt32("projectid", id));
            // Test case steps are keyed by issue ids of this project, so this must stay ahead of
            // the Issue delete.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestCaseStep WHERE TestCaseId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));

            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestCaseTestIssue WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.TestPlanTestCase WHERE TestCaseId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));

            // Raw SQL statements are queued alongside HQL ones and keep their place in the same
            // ordered run.
            queryStack.Add(session.CreateSQLQuery("DELETE FROM gemini_testing_cases WHERE projectid=:projectid").SetInt32("projectid", id));

            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Breeze.Enquiry WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.CodeCommit WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.SourceControlFile WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            // Votes are matched through the raw issues table, since this statement is SQL rather
            // than HQL.
            queryStack.Add(session.CreateSQLQuery("DELETE FROM gemini_issuevotes WHERE issueid in (SELECT issueid FROM gemini_issues WHERE ProjectId=:projectid)").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueAttachment WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueComment WHERE ProjectId=:projectid").SetInt32("projectid", id));
            // Audit rows go if they carry this project id or belong to one of its issues, covering
            // rows matched by either key.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueAudit WHERE projectid = :projectid OR IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            // Links are deleted from both ends, here and in the next statement, so links from
            // other projects' issues that point into this project are removed too.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueLink WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueLink WHERE OtherIssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));

            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueWatcher WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.CustomFieldData WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.AttachmentCustomFieldData WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueResource WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            
            // Rows go if either the component or the issue belongs to the project, which also
            // drops links from other projects' issues to these components.
            queryStack.Add(session.CreateQuery(@"DELETE Solvalix.Gemini.Commons.Entity.IssueComponent WHERE ComponentId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Component WHERE ProjectId=:projectid) 
                                                or IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery(@"DELETE Solvalix.Gemini.Commons.Entity.IssueAffectedVersion WHERE VersionId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Version WHERE ProjectId=:projectid) 
                                                or IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueTimeTracking WHERE ProjectId=:projectid").SetInt32("projectid", id));

            // Issues whose parent is in this project lose the parent and have HierarchyKey
            // cleared, so no row still refers to the parents once the Issue delete below runs.
            queryStack.Add(session.CreateQuery(@"UPDATE Solvalix.Gemini.Commons.Entity.Issue SET ParentIssueId = NULL, HierarchyKey='' 
                            WHERE parentissueid IN (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid)")
                .SetInt32("projectid", id));

            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.IssueWidgetData WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid) ")
                .SetInt32("projectid", id));

            // Cards are removed whether they are tied to one of the project's issues or to the
            // project directly.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.NavigationCard WHERE IssueId in (SELECT Id FROM Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid) OR ProjectId =:projectid")
                .SetInt32("projectid", id));

            // The issues themselves go only after every queued statement above that selects rows
            // by this project's issue ids.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.Issue WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            // Takes no parameter and scans the whole issues table. Example: issue 10 in project 2
            // whose only child was issue 11 in the deleted project has no child left after the
            // delete above, so its isparent flag goes from 1 to 0.
            queryStack.Add((session.CreateSQLQuery(@"UPDATE gemini_issues SET isparent = 0  WHERE isparent = 1 
                        AND NOT EXISTS(SELECT i.issueid FROM gemini_issues i WHERE i.parentissueid = gemini_issues.issueid) ")));
            // Versions and components are deleted after the affected-version and issue-component
            // rows that refer to them.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.Version WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.Component WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.GlobalConfigurationWidgetData WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.UserIssuesView WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.ProjectDocument WHERE ProjectId=:projectid").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.ProjectDefaultValues WHERE ProjectId=:projectid").SetInt32("projectid", id));
            // Removes the project's group memberships along with its documents, defaults and views
            // listed around it.
            queryStack.Add(session.CreateQuery("DELETE Solvalix.Gemini.Commons.Entity.Security.ProjectGroupMembership WHERE ProjectId=:projectid ").SetInt32("projectid", id));
            queryStack.Add(session.CreateQuery("DELETE FROM Solvalix.Gemini.Commons.Entity.SharedView WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            // issue sequences
            queryStack.Add(session.CreateQuery("DELETE FROM Solvalix.Gemini.Commons.Entity.ProjectIssueSequence WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            // project audit
            queryStack.Add(session.CreateQuery("DELETE FROM Solvalix.Gemini.Commons.Entity.ProjectAudit WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            // The project row comes last, once every queued statement that selects rows by this
            // project id has run before it.
            queryStack.Add(session.CreateQuery("DELETE FROM Solvalix.Gemini.Commons.Entity.Project WHERE ProjectId=:projectid")
                .SetInt32("projectid", id));

            // Each statement runs in turn, and an exception stops the loop, leaving the remaining
            // statements unrun.
            foreach (var queryToExecute in queryStack)
                queryToExecute.ExecuteUpdate();
        }

        /// <summary>
        /// Only the entity's Id is used; a null entity throws a NullReferenceException on the
        /// property access.
        /// </summary>
        public override void Delete(Project entity)
        {
            Delete(entity.Id);
        }

        /// <summary>
        /// Overridden with an empty body, so no related objects are evicted for a project.
        /// </summary>
        protected override void EvictRelated(Project entity)
        {

        }

        /// <summary>
        /// Null and 0 both select the row whose ProjectId is null; any other value matches that
        /// project's row.
        /// </summary>
        public ProjectIssueSequence GetProjectIssueSequence(int? projectId)
        {
            if (!projectId.HasValue || projectId == 0)
                return _projectIssueSequence.FindOne(Restrictions.IsNull("ProjectId"));

            return _projectIssueSequence.FindOne(Restrictions.Eq("ProjectId", projectId));
		}

        /// <summary>
        /// A ProjectId of 0 is stored as null so that saved rows match the lookup above. For
        /// example, a sequence saved with ProjectId 0 is written with null and is later found by
        /// GetProjectIssueSequence(0) or GetProjectIssueSequence(null).
        /// </summary>
        public ProjectIssueSequence SaveProjectIssueSequence(ProjectIssueSequence sequence)
        {
            if (sequence.ProjectId.HasValue && sequence.ProjectId.Value == 0)
                sequence.ProjectId = null;

            return _projectIssueSequence.SaveOrUpdate(sequence);
        }

        /// <summary>
        /// Takes the sequence row's own id, not a project id.
        /// </summary>
        public void DeleteProjectIssueSequence(int id)
        {
            _projectIssueSequence.Delete(id);
        }

        /// <summary>
        /// Finds the row through GetProjectIssueSequence, so null or 0 deletes the row that is not
        /// tied to any project.
        /// </summary>
        public void DeleteProjectIssueSequenceByProject(int? projectId)
        {
            _projectIssueSequence.Delete(GetProjectIssueSequence(projectId));
        }
    }
}
