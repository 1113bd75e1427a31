/*
 * Declares the issue store: filtered queries, originator lookups, point-in-time reads, and
 * replacement of an issue's resources, components, affected versions and watchers by id lists.
 * Several query members take an IssuesFilter together with the custom field definitions and the
 * closed status ids. Callers therefore gather both lists before querying. GetIDsQuery lets a
 * caller wrap the filtered query in outer SQL and read back any row type.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueRepository : IRepository<Issue, UserContext>
	{
		List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);
		/// <summary>
		/// Paged form: page and perPage pick a slice, and the out parameter total is returned
		/// alongside the list.
		/// </summary>
		List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int page, int perPage, out int total);
        List<int> GetFilteredIds(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);
        List<Issue> GetRoadmap(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);
		List<Issue> GetAllFromParent(IssuesFilter filter);
		/// <summary>
		/// Takes an issue id and a surround count, and besides the list returns the out values
		/// currentLocation and total.
		/// </summary>
		List<Issue> GetSurrounding(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int issueId, int surround, out int currentLocation, out int total);
		List<Issue> GetIssues(IssuesFilter filter, int maxResults, List<CustomField> customFields, List<int> closedStatuses);
		bool HasRepeatIssues();
		List<Issue> GetRepeated();
		List<Issue> GetItemsForOriginator(IssueOriginatorType type, string name);
		Issue GetLastCreatedIssueForOriginator(IssueOriginatorType type, string name);
		List<Issue> GetCreatedIssuesForOriginator(IssueOriginatorType type, string name);
		Issue Get(int id, DateTime asOf);
		void UpdateResources(int issueId, List<int> resourceIds);
		void UpdateComponents(int issueId, List<int> componentIds);
		void UpdateAffectedVersions(int issueId, List<int> versionIds);
		void UpdateWatchers(int issueId, int projectId, List<int> watchers);
		void UpdateRelation(BaseMetaEntity relation, int newId);
		void MoveTemplate(ProjectTemplateMove move);
		void MoveIssue(int issueId, int newProjectId);
		object GetBreakdown();
		/// <summary>
		/// Generic over the row type T; it takes outer SQL text and an optional parameter
		/// dictionary that defaults to null.
		/// </summary>
		IList<T> GetIDsQuery<T>(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, string outerSQL, Dictionary<string, object> parameters = null);
		List<Pair<int, DateTime?>> GetResourceAvailability(List<int> resources, List<int> closedStatuses);
		/// <summary>
		/// newOrganizationId is nullable while oldOrganizationId is not.
		/// </summary>
		void MoveOrganization(int oldOrganizationId, int? newOrganizationId);
	}
}
