/*
 * Business layer for issues that forwards most work to the issue, attachment and time-tracking
 * repositories, adding its own logic mainly around creation and update. Create and Update tidy
 * nullable ids, save the issue through the base class, then sync the linked resources, components,
 * affected versions and watchers using the saved issue's id. Several reads accept an "as of" date
 * string and fall back to current data when it is empty or cannot be parsed. Issue viewings are
 * recorded with direct SQL through SQLService rather than a repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Gemini.Extensibility;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Business
{
	public class Issues : BaseBusiness<Issue, IIssueRepository, UserContext>, IIssues
	{
		/// <summary>
		/// Issue operations go to the base repository, while attachment and time-tracking work goes
		/// to the two extra repositories kept here.
		/// </summary>
		public Issues(IIssueRepository repository, IIssueAttachmentRepository attachmentRepository,
			IIssueTimeTrackingRepository timeRepository, UserContext userContext)
			: base(repository, userContext)
		{
			_attachmentRepository = attachmentRepository;
			_timeRepository = timeRepository;
		}

		private IIssueAttachmentRepository _attachmentRepository;
		private IIssueTimeTrackingRepository _timeRepository;

		/// <summary>
		/// Returns the historical snapshot only when asOf is non-empty and parses to a date;
		/// otherwise, including for unparsable text, it returns the current issue.
		/// </summary>
		public Issue Get(int id, string asOf)
		{
			if (asOf.HasValue())
			{
				DateTime? asOfDate = ParseDateString.GetDateForString(asOf);

				if (asOfDate.HasValue)
				{
					return Repository.Get(id, asOfDate.Value);
				}
			}

			return Repository.Get(id);
		}

		#region Issues

		/// <summary>
		/// Prepares a new issue (parent hierarchy, nullable ids, creator), saves it, then writes
		/// its link lists keyed by the newly assigned id.
		/// </summary>
		public override Issue Create(Issue entity)
		{
			if (entity.IsSubIssue)
			{
				// ParentIssueId is read with .Value here, so a sub-issue is expected to carry a
				// parent id; if no parent is found the issue is created without a hierarchy key
				// change.
				Issue parentIssue = Get(entity.ParentIssueId.Value);
				if (parentIssue != null)
				{
					//update parent
					parentIssue.IsParent = true;
					// The parent is flagged and saved before the child is created.
					base.Update(parentIssue);

					//add new issue to parent
                    entity.HierarchyKey = parentIssue.HierarchyKey ?? "";
					// The key is the parent's key plus the parent id: a parent with no key and id
					// 5 gives "|5|", and a parent keyed "|2|" with id 5 gives "|2|5|".
					if (entity.HierarchyKey.HasValue())
					{
						entity.HierarchyKey = string.Format("{0}{1}|", entity.HierarchyKey, parentIssue.Id);
					}
					else
					{
						entity.HierarchyKey = string.Format("|{0}|", parentIssue.Id);
					}
				}
			}

			// A zero version id is stored as null, the same as having none.
			if (!entity.FixedInVersionId.HasValue || entity.FixedInVersionId.Value == 0 )
			{
				entity.FixedInVersionId = null;
			}

			// Zero means no creator was supplied; it is filled from the current user, or set to -1
			// when there is no user context.
			if (entity.Creator == 0)
			{
				if (Context != null && Context.User != null)
				{
					entity.Creator = Context.User.Entity.Id;
				}
				else
				{
					entity.Creator = -1;
				}
			}

			if (!entity.OrganizationId.HasValue || entity.OrganizationId.Value == 0)
			{
				entity.OrganizationId = null;
			}


			// The link lists are written after the base create because they need the id the save
			// assigns.
			Issue issue = base.Create(entity);

			// Each link list is written only when its value is non-empty, since a new issue has no
			// existing links to clear.
			if (issue.Resources.HasValue())
			{
				UpdateResources(issue.Id, issue.GetResources());
			}
			if (issue.Components.HasValue())
			{
				UpdateComponents(issue.Id, issue.GetComponents());
			}
			if (issue.AffectedVersions.HasValue())
			{
				UpdateAffectedVersions(issue.Id, issue.GetAffectedVersions());
			}
			if (issue.Watchers.HasValue())
			{
				UpdateWatchers(issue.Id, issue.ProjectId, issue.GetWatchers());
			}

			return issue;
		}

		/// <summary>
		/// Normalises zero version and organization ids to null the same way Create does, then
		/// saves.
		/// </summary>
		public override Issue Update(Issue entity)
		{
			if (!entity.FixedInVersionId.HasValue || entity.FixedInVersionId == 0)
			{
				entity.FixedInVersionId = null;
			}
			if (!entity.OrganizationId.HasValue || entity.OrganizationId.Value == 0)
			{
				entity.OrganizationId = null;
			}

			Issue issue = base.Update(entity);

			// Unlike Create, all four link lists are rewritten on every update, whether or not
			// their values are empty.
			UpdateResources(issue.Id, issue.GetResources());
			UpdateComponents(issue.Id, issue.GetComponents());
			UpdateWatchers(issue.Id, issue.ProjectId, issue.GetWatchers());
			UpdateAffectedVersions(issue.Id, issue.GetAffectedVersions());

			return issue;
		}

		public List<Issue> GetSurrounding(IssuesFilter filter,
			List<CustomField> customFields, List<int> closedStatuses, int issueId, int surround, out int currentLocation, out int total)
		{
			return Repository.GetSurrounding(filter, customFields, closedStatuses, issueId, surround, out currentLocation, out total);
		}

		public List<Issue> GetFiltered(IssuesFilter filter,
			List<CustomField> customFields, List<int> closedStatuses)
		{
			return Repository.GetFiltered(filter, customFields, closedStatuses);
		}

		public List<Issue> GetFiltered(IssuesFilter filter,
			List<CustomField> customFields, List<int> closedStatuses, int page, int perPage, out int total)
		{
			return Repository.GetFiltered(filter, customFields, closedStatuses, page, perPage, out total);
		}

		public List<int> GetFilteredIds(IssuesFilter filter,
			List<CustomField> customFields, List<int> closedStatuses)
		{
			return Repository.GetFilteredIds(filter, customFields, closedStatuses);
		}

		public List<Issue> GetRoadmap(IssuesFilter filter, List<CustomField> customFields, List<int> closedStatuses)
		{
			return Repository.GetRoadmap(filter, customFields, closedStatuses);
		}

		/// <summary>
		/// filter.Issues is taken as the id of the root issue. The root is fetched separately and
		/// put at index 0, ahead of the repository's results.
		/// </summary>
		public List<Issue> GetAllFromParent(IssuesFilter filter)
		{
			int result = filter.Issues.ToInt();

			List<Issue> list = Repository.GetAllFromParent(filter);

			// When AsOf is set but does not parse, GetValueOrDefault passes DateTime.MinValue as
			// the snapshot date.
			list.Insert(0, filter.AsOf.HasValue() ? Repository.Get(result, ParseDateString.GetDateForString(filter.AsOf).GetValueOrDefault()) : Repository.Get(result));

			return list;
		}

		public List<Issue> GetIssues(IssuesFilter filter, int maxResults, List<CustomField> customFields, List<int> closedStatuses)
		{
			return Repository.GetIssues(filter, maxResults, customFields, closedStatuses);
		}

		#endregion

		#region Issue Attachments

		public IssueAttachment GetAttachment(int fileId)
		{
			return _attachmentRepository.Get(fileId);
		}

		public List<IssueAttachment> GetIssueAttachments(int issueId)
		{
			return _attachmentRepository.GetIssueAttachments(issueId);
		}

		public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId)
		{
			return _attachmentRepository.GetAllIssueAttachmentsLazy(issueId);
		}

		public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId, DateTime asOf)
		{
			return _attachmentRepository.GetAllIssueAttachmentsLazy(issueId, asOf);
		}

		public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(List<int> issueIds, DateTime? asOf)
		{
			return _attachmentRepository.GetAllIssueAttachmentsLazy(issueIds,asOf);
		}

		public List<IssueAttachment> GetCommentAttachment(int issueId, int commentId)
		{
			return _attachmentRepository.GetCommentAttachment(issueId,commentId);
		}

		public List<IssueAttachment> GetCommentAttachment(int issueId)
		{
			return _attachmentRepository.GetCommentAttachment(issueId);
		}

		public List<IssueAttachment> GetCommentAttachment(int issueId, DateTime asOf)
		{
			return _attachmentRepository.GetCommentAttachment(issueId, asOf);
		}

		public IssueAttachment IssueAttachmentCreate(IssueAttachment attachment)
		{
			return _attachmentRepository.Save(attachment);
		}

		public IssueAttachment IssueAttachmentUpdate(IssueAttachment attachment)
		{
			return _attachmentRepository.SaveOrUpdate(attachment);
		}

		public void IssueAttachmentDelete(int Id)
		{
			_attachmentRepository.Delete(Id);
		}

		public void DeleteCommentAttachment(int commentId)
		{
			_attachmentRepository.DeleteCommentAttachment(commentId);
		}

		#endregion

		#region Issue Time Trackings

		public IssueTimeTracking GetIssueTimeTracking(int Id)
		{
			return _timeRepository.Get(Id);
		}

		public List<IssueTimeTracking> GetAllIssueTimes(int issueId)
		{
			return _timeRepository.GetAllIssueTimes(issueId);
		}

		public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId)
		{
			return _timeRepository.GetAllIssueTimesLazy(issueId);
		}

		public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(int issueId, DateTime asOf)
		{
			return _timeRepository.GetAllIssueTimesLazy(issueId, asOf);
		}

		public IEnumerable<IssueTimeTracking> GetAllIssueTimesLazy(List<int> issueIds, DateTime? asOf)
		{
			return _timeRepository.GetAllIssueTimesLazy(issueIds, asOf);
		}
		public IssueTimeTracking CreateIssueTimeTracking(IssueTimeTracking timeTracking)
		{
			return _timeRepository.Save(timeTracking);
		}

		public IssueTimeTracking UpdateIssueTimeTracking(IssueTimeTracking timeTracking)
		{
			return _timeRepository.SaveOrUpdate(timeTracking);
		}

		public void DeleteIssueTimeTracking(int Id)
		{
			_timeRepository.Delete(Id);
		}

		public int GetTimeCount()
		{
			return _timeRepository.GetCount();
		}

		#endregion

		#region Issue Resources

		/// <summary>
		/// Each of these link updates passes the complete id list for the issue straight to the
		/// repository.
		/// </summary>
		public void UpdateResources(int issueId, List<int> resourceIds)
		{
			Repository.UpdateResources(issueId, resourceIds);
		}

		#endregion

		#region Issue Components

		public void UpdateComponents(int issueId, List<int> componentIds)
		{
			Repository.UpdateComponents(issueId, componentIds);
		}

		#endregion

		#region Issue Affected Versions

		public void UpdateAffectedVersions(int issueId, List<int> affectedVersionIds)
		{
			Repository.UpdateAffectedVersions(issueId, affectedVersionIds);
		}

		#endregion

		#region Issue Watchers

		public void UpdateWatchers(int issueId, int projectId, List<int> watchers)
		{
            Repository.UpdateWatchers(issueId, projectId, watchers);

		}

		#endregion

		#region Issue Relations

		public void UpdateRelation(BaseMetaEntity relation, int newId)
		{
			Repository.UpdateRelation(relation,newId);
		}

		#endregion

	    /// <summary>
	    /// Fills unset fields on an issue from project defaults and returns the same instance.
	    /// </summary>
	    public Issue SetDefaultValues(Issue issue, ProjectDefaultValues defaults)
	    {
            // Issues with no valid project are returned untouched, without even the reporter being
            // filled in.
            if (issue.ProjectId <= 0) return issue;

            // The reporter is filled from the current user before the defaults null check, so this
            // step runs even when no defaults are given.
            if (issue.ReportedBy == 0)
            {
                issue.ReportedBy = Context.User.Entity.Id;
            }

            if (defaults == null) return issue;

            if (issue.Description == string.Empty)
            {
                issue.Description = string.Empty;
            }

            // A zero id counts as unset; only those fields take the project's default, and any
            // non-zero value is kept.
            if (issue.PriorityId == 0)
            {
                issue.PriorityId = defaults.Values.PriorityId;
            }
            if (issue.SeverityId == 0)
            {
                issue.SeverityId = defaults.Values.SeverityId;
            }
            if (issue.TypeId == 0)
            {
                issue.TypeId = defaults.Values.TypeId;
            }
            if (issue.StatusId == 0)
            {
                issue.StatusId = defaults.Values.StatusId;
            }
            if (issue.ResolutionId == 0)
            {
                issue.ResolutionId = defaults.Values.ResolutionId;
            }
            return issue;
        }

        public void MoveTemplate(ProjectTemplateMove move)
        {
            Repository.MoveTemplate(move);
        }

        public void MoveIssue(int issueId, int newProjectId)
        {
            Repository.MoveIssue(issueId, newProjectId);
        }

        #region Issue Repeater

        public bool HasRepeatIssues()
        {
            return Repository.HasRepeatIssues();
        }

        public List<Issue> GetRepeated()
        {
            return Repository.GetRepeated();
        }

        #endregion

        public List<Issue> GetItemsForOriginator(IssueOriginatorType type, string name)
        {
            return Repository.GetItemsForOriginator(type, name);
        }

        public Issue GetLastCreatedIssueForOriginator(IssueOriginatorType type, string name)
        {
            return Repository.GetLastCreatedIssueForOriginator(type, name);
        }

        public List<Issue> GetCreatedIssuesForOriginator(IssueOriginatorType type, string name)
        {
            return Repository.GetCreatedIssuesForOriginator(type, name);
        }


        public object GetBreakdown()
        {
            return Repository.GetBreakdown();
        }

        public IList<T> GetIDsQuery<T>(IssuesFilter filter,	List<CustomField> customFields, List<int> closedStatuses, string outerSQL, Dictionary<string, object> parameters = null)
        {
            return Repository.GetIDsQuery<T>(filter, customFields, closedStatuses, outerSQL, parameters);
        }

        public List<Pair<int, DateTime?>> GetResourceAvailability(List<int> resources, List<int> closedStatuses)
        {
            return Repository.GetResourceAvailability(resources, closedStatuses);
        }

        public List<IssueTimeTracking> FindTimeWhere(System.Linq.Expressions.Expression<Func<IssueTimeTracking, bool>> filter)
        {
            return this._timeRepository.FindWhere(filter);
        }

        public void MoveOrganization(int oldOrganizationId, int? newOrganizationId)
        {
            Repository.MoveOrganization(oldOrganizationId, newOrganizationId);
        }


        /// <summary>
        /// For each issue id, any existing viewing row for this user is deleted first, so this
        /// method never leaves more than one row per issue and user. When viewing is false the row
        /// is only removed; when true a fresh row is inserted with the database's UTC time.
        /// </summary>
        public void RegisterViewing(List<int> ids, int userId, bool viewing)
        {
            ids.ForEach(id =>
            {
                // One parameter object serves both the delete and the insert for this id.
                var sql = new { issueId = id, userid = userId };

                SQLService.Instance.ExecuteQuery("DELETE FROM gemini_issueviewings WHERE  issueId = @issueId AND userid = @userid", sql);

                if (viewing)
                {
                    SQLService.Instance.ExecuteQuery("INSERT INTO gemini_issueviewings (issueid, userid, dateviewed) VALUES  (@issueid, @userid, GETUTCDATE() )",sql);
                }
            });
        }

        /// <summary>
        /// Returns the user id, issue id and viewing time for every stored viewing of the given
        /// issues, passing the id list as a single query parameter.
        /// </summary>
        public List<UserViewing> GetViewings(List<int> ids)
        {
            return SQLService.Instance.RunQuery<UserViewing>("SELECT userid, issueid, dateviewed FROM gemini_issueviewings WHERE issueid in (@issueIds)", new { issueIds = ids }).ToList();
        }
	}
}
