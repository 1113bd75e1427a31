/*
 * Declares the issue business contract on top of the generic IBusiness for Issue with a
 * UserContext. It adds filtered and paged queries, originator lookups, attachment and
 * time-tracking operations, relation and membership updates, and viewing registration. Most query
 * methods take the same three inputs: an IssuesFilter, the custom field list and the closed status
 * ids. Callers therefore gather those before calling. Attachment and time reads come both as Lists
 * and as IEnumerable "Lazy" variants, some with an as-of point.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Contracts;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IIssues : IBusiness<Issue, UserContext>
    {
        /// <summary>
        /// Here asOf is a string, while the attachment and time-tracking overloads take a DateTime.
        /// </summary>
        Issue Get(int id, string asOf);

        List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);

        /// <summary>
        /// This is the paged overload: page and perPage select the slice, and total is set through
        /// an out parameter alongside the returned list.
        /// </summary>
        List<Issue> GetFiltered(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int page, int perPage, out int total);

        /// <summary>
        /// It takes the same three inputs as GetFiltered but returns only int ids, not Issue
        /// entities.
        /// </summary>
        List<int> GetFilteredIds(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);
        List<Issue> GetRoadmap(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses);

        List<Issue> GetAllFromParent(IssuesFilter filter);

        /// <summary>
        /// It returns issues around issueId, with surround as the requested spread. Two out values,
        /// currentLocation and total, are set with the list.
        /// </summary>
        List<Issue> GetSurrounding(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, int issueId, int surround, out int currentLocation, out int total);

        /// <summary>
        /// The maxResults bound comes before the custom fields and closed statuses, unlike the
        /// other filter overloads.
        /// </summary>
        List<Issue> GetIssues(IssuesFilter filter, int maxResults, List<CustomField> customFields, List<int> closedStatuses);

        bool HasRepeatIssues();

        List<Issue> GetRepeated();

        List<Issue> GetItemsForOriginator(IssueOriginatorType type, string name);

        Issue GetLastCreatedIssueForOriginator(IssueOriginatorType type, string name);

        List<Issue> GetCreatedIssuesForOriginator(IssueOriginatorType type, string name);

        #region Attachments

        List<IssueAttachment> GetIssueAttachments(int issueId);

        IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId);

        IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId, System.DateTime asOf);

        /// <summary>
        /// This overload takes many issue ids at once, and its asOf is nullable, unlike the
        /// single-issue overload where a DateTime is required.
        /// </summary>
        IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(List<int> issueId, System.DateTime? asOf);

        IssueAttachment GetAttachment(int fileId);

        /// <summary>
        /// The overloads narrow by issue and comment id, by issue alone, or by issue with an as-of
        /// DateTime.
        /// </summary>
        List<IssueAttachment> GetCommentAttachment(int issueId, int commentId);

        List<IssueAttachment> GetCommentAttachment(int issueId);

        List<IssueAttachment> GetCommentAttachment(int issueId, System.DateTime asOf);

        IssueAttachment IssueAttachmentCreate(IssueAttachment attachment);

        IssueAttachment IssueAttachmentUpdate(IssueAttachment attachment);

        void IssueAttachmentDelete(int Id);

        void DeleteCommentAttachment(int commentId);

        #endregion

        #region Time Tracking

        List<IssueTimeTracking> GetAllIssueTimes(int issueId);

        IssueTimeTracking GetIssueTimeTracking(int issueId);

        IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId);

        IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId, System.DateTime asOf);

        /// <summary>
        /// This mirrors the attachment overload: several issue ids with an optional as-of DateTime.
        /// </summary>
        IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(List<int> issueIds, System.DateTime? asOf);

        IssueTimeTracking CreateIssueTimeTracking(IssueTimeTracking timeTracking);

        IssueTimeTracking UpdateIssueTimeTracking(IssueTimeTracking timeTracking);

        void DeleteIssueTimeTracking(int  Id);
        int GetTimeCount();

        /// <summary>
        /// The filter is a LINQ expression tree rather than a compiled delegate, so the predicate
        /// reaches the implementation as data.
        /// </summary>
        List<IssueTimeTracking> FindTimeWhere(System.Linq.Expressions.Expression<System.Func<IssueTimeTracking, bool>> filter);

        #endregion

        void UpdateResources(int issueId, List<int> resourceIds);

        void UpdateComponents(int issueId, List<int> componentIds);

        void UpdateAffectedVersions(int issueId, List<int> componentIds);

        /// <summary>
        /// Unlike the sibling Update methods, this one also takes the projectId along with the
        /// issue and the id list.
        /// </summary>
        void UpdateWatchers(int issueId, int projectId, List<int> watchers);        

        void UpdateRelation(Foundation.Commons.Entity.BaseMetaEntity relation, int newId);

        void MoveTemplate(Commons.Meta.ProjectTemplateMove move);

        void MoveIssue(int issueId, int newProjectId);

        object GetBreakdown();

        /// <summary>
        /// T is the element type of the returned IList, and outerSQL is a string passed along with
        /// the usual filter inputs. The parameters dictionary defaults to null when omitted.
        /// </summary>
        IList<T> GetIDsQuery<T>(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses, string outerSQL, Dictionary<string, object> parameters = null);

        /// <summary>
        /// Each result pairs an int with a nullable DateTime, derived from the given resource ids
        /// and closed statuses.
        /// </summary>
        List<Pair<int, System.DateTime?>> GetResourceAvailability(List<int> resources, List<int> closedStatuses);
        /// <summary>
        /// newOrganizationId is nullable, so null is an accepted target.
        /// </summary>
        void MoveOrganization(int oldOrganizationId, int? newOrganizationId);

        /// <summary>
        /// A single viewing flag and user id apply to the whole id list.
        /// </summary>
        void RegisterViewing(List<int> ids, int userId, bool viewing);

        List<UserViewing> GetViewings(List<int> ids);
    }
}
