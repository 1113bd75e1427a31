using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons;
using SolvaLix.Gemini.Commons.Rest;
using System;

namespace SolvaLix.Gemini.WebServices
{
  /// <summary>
  /// Thin wrapper over the issues endpoints. Every call builds a path under "/api/issues.ashx" and
  /// hands it, with an optional body and verb, to GetResponse from BaseService. Nothing is
  /// validated or cached here, so bad ids or bodies reach the server as they are.
  /// </summary>
  public class IssuesService:BaseService
  {
        /// <summary>
        /// Leaves connection settings at whatever BaseService sets by default. Without the other
        /// constructor, url and credentials must be supplied some other way before any call.
        /// </summary>
        public IssuesService()
        {
        }

        /// <summary>
        /// Passes the server address and credentials straight to BaseService.
        /// </summary>
        public IssuesService(string url, string username, string password, string apiKey)
            :base(url, username, password, apiKey)
	{
	}

        public IssueEN GetIssue(int issueId) 
        {
            // The id is concatenated as it stands. A zero or negative id is still sent, for
            // example "/issues/-5".
            return GetResponse<IssueEN>("/api/issues.ashx/issues/"+ issueId);
        }

        public IssueEN CreateIssue(IssueEN issue)
        {
            return GetResponse<IssueEN>("/api/issues.ashx/issues", issue, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Create an issue with minimal entries
        /// Example issue json
        /// {
        /// ProjectID: 1,
        /// IssueTypeID: 1,
        /// PriorityID: 1,
        /// Description:"Test",
        /// ShortDescription:"Test"
        /// }
        /// </summary>
        /// <param name="issue"></param>
        /// <returns>IssueEN</returns>
        public IssueEN CreatePartialIssue(IssueEN issue)
        {
            // Posts to the partial endpoint, so only the fields shown in the example need to be
            // set.
            return GetResponse<IssueEN>("/api/issues.ashx/issuespartial", issue, RestConstants.RequestType.Post);
        }

        public IssueEN UpdateIssue(IssueEN issue)
        {
            // The route id comes from issue.IssueID, so that id must be set on the object. A null
            // issue throws before the request.
            return GetResponse<IssueEN>("/api/issues.ashx/issues/" + issue.IssueID, issue, RestConstants.RequestType.Put);
        }

        /// <summary>
        /// Issue must include all associated objects, e.g. Watchers etc.
        /// Issue state will take precedence over transition preferences
        /// Set Force update to true will override state conditions e..g Force close if issue is resolved
        /// </summary>
        /// <param name="issue"></param>
        /// <returns>IssueEN</returns>
        public IssueEN UpdateFullIssue(IssueEN issue, bool forceUpdate) {
            // The force flag is written into the path as 1 or 0, not as true or false. For
            // example, issue 42 with forceUpdate true becomes
            // "/api/issues.ashx/issuesfull/42/force/1". The route keys on issue.IssueID, so a null
            // issue throws before any request is sent.
            return GetResponse<IssueEN>(string.Format("/api/issues.ashx/issuesfull/{0}/force/{1}", issue.IssueID, forceUpdate ? 1 : 0), issue, RestConstants.RequestType.Put);
        }

        public void DeleteIssue(int issueId)
        {
            // The typed response is ignored. The IssueEN type argument only satisfies the generic
            // call and carries no result.
            GetResponse<IssueEN>("/api/issues.ashx/issues/" + issueId, null, RestConstants.RequestType.Delete);
        }

        public IssueEN CopyIssue(int issueId, IssueComponentEN[] components, int linkType)
        {
            // The link type goes in the path while the components are the PUT body, so the copy
            // options travel in two places. A null components array is passed to GetResponse as it
            // stands.
            return GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/linktype/{1}/copyissue", issueId, linkType), components, RestConstants.RequestType.Put);
        }

        public void MoveIssue(int issueId, int toProjectId, IssueComponentEN[] components, bool resetHistory)
        {
             // resetHistory is encoded as 1 or 0 in the path. The component array is the PUT body,
             // and the typed response is discarded, so the caller gets no moved issue back.
             GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/project/{1}/resethistory/{2}/moveissue", issueId, toProjectId, resetHistory ? 1: 0), components, RestConstants.RequestType.Put);
        }

        public IssueEN[] GetMyWork()
        {
            return GetResponse<IssueEN[]>("/api/issues.ashx/mywork");
        }

        public IssueEN[] GetMyWatchedIssues()
        {
            return GetResponse<IssueEN[]>("/api/issues.ashx/mywatched");
        }

        /// <summary>
        /// Retrieve a list of Issues based on a user defined filter
        /// If matching more than IssuesLimit (currently 200) then a paged result set is returned instead
        /// </summary>
        /// <param name="filter"></param>
        /// <returns>IssueEN[]</returns>
        public IssueEN[] GetFilteredIssues(IssuesFilterEN filter)
        {
            // The filter is the POST body. Per the summary, matches over the limit come back
            // paged.
            return GetResponse<IssueEN[]>("/api/issues.ashx/issues/filters", filter, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Retrieve a list of Issues based on a system or user filter
        /// If matching more than IssuesLimit (currently 200) then a paged result set is returned instead
        /// System Filters:
        /// 11 = My Issues
        /// 20 = My Watched Issues
        /// 15 = All Open Issues
        /// 14 = Recently resolved issues
        /// 16 = Recently created issues
        /// 17 = Recently Viewed/Updated
        /// </summary>
        /// <param name="filterId"></param>
        /// <returns>IssueEN[]</returns>
        public IssueEN[] GetFilteredIssues(int filterId)
        {
            // POST with a null body; only the filter id in the path selects the issues.
            return GetResponse<IssueEN[]>("/api/issues.ashx/issues/filters/" + filterId, null, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Retrieve a list of Issues based on a user defined filter with a set page size and page to retrieve. 
        /// Page size is limited to IssuesLimit (currently 200) for peformance reasons
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="startpage"></param>
        /// <param name="pageSize"></param>
        /// <param name="includeAttachments"></param>
        /// <returns>PagedIssuesResultBag</returns>
        public PagedIssuesResultBag GetPagedFilteredIssues(IssuesFilterEN filter, int startpage, int pageSize, bool includeAttachments)
        {
            // Paging options travel in the query string and the filter travels in the POST body.
            // includeAttachments is sent as 1 or 0. For example, page 2 with size 50 and no
            // attachments gives "?startpage=2&pagesize=50&includeattachments=0".
            return GetResponse<PagedIssuesResultBag>(string.Format("/api/issues.ashx/paged?startpage={0}&pagesize={1}&includeattachments={2}", startpage, pageSize, includeAttachments ? 1 : 0), filter, RestConstants.RequestType.Post);
        }

        public IssueCommentEN GetComment(int issueId, int commentId)
        {
            return GetResponse<IssueCommentEN>(string.Format("/api/issues.ashx/issues/{0}/comments/{1}", issueId, commentId));
        }

        public IssueCommentEN[] GetComments(int issueId)
        {
            return GetResponse<IssueCommentEN[]>(string.Format("/api/issues.ashx/issues/{0}/comments", issueId));
        }

        public IssueCommentEN CreateComment(int issueId, IssueCommentEN comment)
        {
            return GetResponse<IssueCommentEN>(string.Format("/api/issues.ashx/issues/{0}/comments", issueId), comment, RestConstants.RequestType.Post);
        }

        public IssueCommentEN UpdateComment(int issueId, IssueCommentEN comment)
        {
            // The route id is taken from comment.CommentID, so the comment object must carry its
            // own id alongside issueId.
            return GetResponse<IssueCommentEN>(string.Format("/api/issues.ashx/issues/{0}/comments/{1}", issueId, comment.CommentID), comment, RestConstants.RequestType.Put);
        }

        public void DeleteComment(int issueId, int commentId)
        {
            // The IssueEN type argument is unrelated to comments; the response is discarded.
            GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/comments/{1}", issueId, commentId), null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Overload by argument count. With a timeEntryId it returns one entry; without one it
        /// returns the list.
        /// </summary>
        public IssueTimeEntryEN GetTimeLogged(int issueId, int timeEntryId)
        {
            return GetResponse<IssueTimeEntryEN>(string.Format("/api/issues.ashx/issues/{0}/time/{1}", issueId, timeEntryId));
        }
        
        public IssueTimeEntryEN[] GetTimeLogged(int issueId)
        {
            return GetResponse<IssueTimeEntryEN[]>(string.Format("/api/issues.ashx/issues/{0}/time", issueId));
        }

        /// <summary>
        /// JSON units are in hours so time of 1 = 1 hours
        /// Example json
        /// {
        /// TimeSpent: 1.2,
        /// Description: "test",
        /// UserID:1
        /// }
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public IssueTimeEntryEN CreateTimeLog(int issueId, IssueTimeEntryEN time)
        {
            return GetResponse<IssueTimeEntryEN>(string.Format("/api/issues.ashx/issues/{0}/time", issueId), time, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// JSON units are in hours so time of 1 = 1 hours
        /// Example json
        /// {
        /// TimeSpent: 1.2,
        /// Description: "test",
        /// UserID:1
        /// }
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public IssueTimeEntryEN UpdateTimeLog(int issueId, IssueTimeEntryEN time)
        {
            // The route id comes from time.EntryID. TimeSpent is in hours, so 1.5 means ninety
            // minutes.
            return GetResponse<IssueTimeEntryEN>(string.Format("/api/issues.ashx/issues/{0}/time/{1}", issueId, time.EntryID), time, RestConstants.RequestType.Put);
        }

        public void DeleteTimeLogged(int issueId, int timeEntryId)
        {
            // The response is discarded; the type argument only fills the generic call.
            GetResponse<IssueTimeEntryEN>(string.Format("/api/issues.ashx/issues/{0}/time/{1}", issueId, timeEntryId), null, RestConstants.RequestType.Delete);
        }


        
        public SourceControlEN GetSourceControlFile(int issueId, int sourceControlFileId)
        {
            return GetResponse<SourceControlEN>(string.Format("/api/issues.ashx/issues/{0}/sourcecontrol/{1}", issueId, sourceControlFileId));
        }
        
        public SourceControlEN[] GetSourceControlFiles(int issueId)
        {
            return GetResponse<SourceControlEN[]>(string.Format("/api/issues.ashx/issues/{0}/sourcecontrol", issueId));
        }

         /// <summary>
        /// Example json
        /// {
        /// FileName: "Test.cs",
        /// Location: "/Test/Test.cs",
        /// ExtraInfo:"Changelist 12345"
        /// }
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="sourceControlFile"></param>
        public SourceControlEN CreateSourceControlFile(int issueId, SourceControlEN sourceControlFile)
        {
            return GetResponse<SourceControlEN>(string.Format("/api/issues.ashx/issues/{0}/sourcecontrol", issueId), sourceControlFile, RestConstants.RequestType.Post);
        }
        
        public SourceControlEN UpdateSourceControlFile(int issueId, SourceControlEN sourceControlFile)
        {
            // The route id is sourceControlFile.FileID, so the object must already hold the id of
            // an existing entry.
            return GetResponse<SourceControlEN>(string.Format("/api/issues.ashx/issues/{0}/sourcecontrol/{1}", issueId, sourceControlFile.FileID), sourceControlFile, RestConstants.RequestType.Put);
        }

        public void DeleteSourceControlFile(int issueId, int sourceControlFileId)
        {
            GetResponse<SourceControlEN>(string.Format("/api/issues.ashx/issues/{0}/sourcecontrol/{1}", issueId, sourceControlFileId), null, RestConstants.RequestType.Delete);
        }
                

        public FileEN GetAttachment(int issueId, int fileId)
        {
            return GetResponse<FileEN>(string.Format("/api/issues.ashx/issues/{0}/attachments/{1}", issueId, fileId));
        }
        
        public FileEN[] GetAttachments(int issueId)
        {
            return GetResponse<FileEN[]>(string.Format("/api/issues.ashx/issues/{0}/attachments", issueId));
        }

        /// <summary>
        /// Returns a single FileEN even though the path ends in the plural "attachments".
        /// </summary>
        public FileEN GetCommentAttachment(int issueId, int commentId)
        {
            return GetResponse<FileEN>(string.Format("/api/issues.ashx/issues/{0}/comments/{1}/attachments", issueId, commentId));
        }

        public FileEN CreateAttachment(int issueId, FileEN file)
        {
            return GetResponse<FileEN>(string.Format("/api/issues.ashx/issues/{0}/attachments", issueId), file, RestConstants.RequestType.Post);
        }

        public FileEN UpdateAttachment(int issueId, FileEN file)
        {
            // The route id is file.FileID, taken from the body object rather than a separate
            // argument.
            return GetResponse<FileEN>(string.Format("/api/issues.ashx/issues/{0}/attachments/{1}", issueId, file.FileID), file, RestConstants.RequestType.Put);
        }

        public void DeleteAttachment(int issueId, int fileId)
        {
            GetResponse<FileEN>(string.Format("/api/issues.ashx/issues/{0}/attachments/{1}", issueId, fileId), null, RestConstants.RequestType.Delete);
        }


        
        public IssueLinkEN GetLink(int issueId, int linkId)
        {
            return GetResponse<IssueLinkEN>(string.Format("/api/issues.ashx/issues/{0}/links/{1}", issueId, linkId));
        }
        
        public IssueLinkEN[] GetLinks(int issueId)
        {
            return GetResponse<IssueLinkEN[]>(string.Format("/api/issues.ashx/issues/{0}/links", issueId));
        }

        /// <summary>
        /// Example json of issue to create a link
        /// {
        /// Reason: "Duplicate issue of",
        /// IssueID:11183
        /// }
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="link"></param>
        public IssueLinkEN CreateLink(int issueId, IssueLinkEN link)
        {
            return GetResponse<IssueLinkEN>(string.Format("/api/issues.ashx/issues/{0}/links", issueId), link, RestConstants.RequestType.Post);
        }
        
        public IssueLinkEN UpdateLink(int issueId, IssueLinkEN link)
        {
            // The route id is link.IssueLinkID. Note the contrast with CreateLink's example, where
            // IssueID names the target issue.
            return GetResponse<IssueLinkEN>(string.Format("/api/issues.ashx/issues/{0}/links/{1}", issueId, link.IssueLinkID), link, RestConstants.RequestType.Put);
        }

        public void DeleteLink(int issueId, int linkId)
        {
            GetResponse<IssueLinkEN>(string.Format("/api/issues.ashx/issues/{0}/links/{1}", issueId, linkId), null, RestConstants.RequestType.Delete);
        }


        
        /// <summary>
        /// Retrieve all information for a sub task or issue is available through this endpoint
        /// Note that sub issue processing logic will set start date and resolition date etc. depending on if
        /// any subissues are outstanding/completed for the parent issue.
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="subIssueId"></param>
        /// <returns></returns>
        public IssueEN GetSubIssue(int issueId, int subIssueId)
        {
            return GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/subissues/{1}", issueId, subIssueId));
        }

        public IssueEN[] GetSubIssues(int issueId)
        {
            return GetResponse<IssueEN[]>(string.Format("/api/issues.ashx/issues/{0}/subissues", issueId));
        }

        /// <summary>
        /// This endpoint will return all sub issues, this is in addition to any Issue Links
        /// </summary>
        /// <param name="issueId"></param>
        /// <returns></returns>
        public int GetAllSubIssueCount(int issueId) 
        {
            // The body is read as a bare integer rather than an object.
            return GetResponse<int>(string.Format("/api/issues.ashx/issues/{0}/subissuescount", issueId));
        }

        /// <summary>
        /// Create a subissue with json.
        /// Example json for a parent issue
        /// {
        /// ProjectID: 1,
        /// IssueTypeID: 1,
        /// PriorityID: 1,
        /// Description:"Test",
        /// ShortDescription:"Test"
        /// }
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="subIssue"></param>
        public IssueEN CreateSubIssue(int issueId, IssueEN subIssue)
        {
            return GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/subissues", issueId), subIssue, RestConstants.RequestType.Post);
        }

        /// <summary>
        /// Similar to update issue but the entire issue object must be present
        /// Note that sub issue processing logic will set start date and resolition date etc. depending on if
        /// any subissues are outstanding/completed for the parent issue.
        /// Because of this submitting a start date/resolution/close date/update will be ignored
        /// Managers may override by setting ManagerOverride : true in json.
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="subIssue"></param>
        /// <returns>IssueEN</returns>
        public IssueEN UpdateSubIssue(int issueId, IssueEN subIssue)
        {
            // The route id is subIssue.IssueID, under parent issueId. Date fields the server
            // manages may be ignored unless ManagerOverride is set.
            return GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/subissues/{1}", issueId, subIssue.IssueID), subIssue, RestConstants.RequestType.Put);
        }

        public void DeleteSubIssue(int issueId, int subIssueId)
        {
            // Deletes through the parent's subissues route, so both ids must match that relation.
            GetResponse<IssueEN>(string.Format("/api/issues.ashx/issues/{0}/subissues/{1}", issueId, subIssueId), null, RestConstants.RequestType.Delete);
        }
               
        public IssueExtraEN GetIssueHistory(int issueId, int issueHistoryId)
        {
            // Overload with a history id returns one entry; the other overload returns the full
            // list.
            return GetResponse<IssueExtraEN>(string.Format("/api/issues.ashx/issues/{0}/history/{1}", issueId, issueHistoryId));
        }
        
        public IssueExtraEN[] GetIssueHistory(int issueId)
        {
            return GetResponse<IssueExtraEN[]>(string.Format("/api/issues.ashx/issues/{0}/history", issueId));
        }

        /// <summary>
        /// E.g. json addition at top of description
        /// Note that useridadding (logged user) will be used as userid and label will show custom name for history
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="issueHistory"></param>
        public IssueExtraEN CreateIssueHistory(int issueId, IssueExtraEN issueHistory)
        {
            // The server records the logged-in user as the author, whatever user id the body
            // holds.
            return GetResponse<IssueExtraEN>(string.Format("/api/issues.ashx/issues/{0}/history", issueId), issueHistory, RestConstants.RequestType.Post);
        }


        
        public IssueWatcherEN[] GetIssueAlertRecepients(int issueId)
        {
            return GetResponse<IssueWatcherEN[]>(string.Format("/api/issues.ashx/issues/{0}/alerts", issueId));
        }

        public IssueWatcherEN[] GetWatchers(int issueId)
        {
            return GetResponse<IssueWatcherEN[]>(string.Format("/api/issues.ashx/issues/{0}/watchers", issueId));
        }

        public IssueWatcherEN[] GetWatchers(int issueId, DateTime fromDate)
        {
            // This route has the same shape as the one in GetWatcher, "watchers/{1}". Only the
            // text that GetDate produces for the second segment tells a date lookup apart from a
            // watcher id lookup. Any change to GetDate's format changes which request the server
            // sees.
            return GetResponse<IssueWatcherEN[]>(string.Format("/api/issues.ashx/issues/{0}/watchers/{1}", issueId, GetDate(fromDate)));
        }

        public IssueWatcherEN GetWatcher(int issueId, int watcherId)
        {
            // Shares the path shape with the date overload of GetWatchers; see the note there.
            return GetResponse<IssueWatcherEN>(string.Format("/api/issues.ashx/issues/{0}/watchers/{1}", issueId, watcherId));
        }

        public IssueWatcherEN CreateWatcher(int issueId, IssueWatcherEN watcher)
        {
                return GetResponse<IssueWatcherEN>(string.Format("/api/issues.ashx/issues/{0}/watchers", issueId), watcher, RestConstants.RequestType.Post);
        }

        public void DeleteWatcher(int issueId, int watcherId)
        {
            GetResponse<IssueWatcherEN>(string.Format("/api/issues.ashx/issues/{0}/watchers/{1}", issueId, watcherId), null, RestConstants.RequestType.Delete);
        }

        /// <summary>
        /// Notify the issue originator for an email, this can be on creation of an issue for a dev or on resolution for the person who raised an issue
        /// This end point can be configured so only one email is sent out and authentication can also be set.
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="type"></param>
        public bool NotifyIssueOriginator(int issueId, IssueOriginatorType type)
        {
            // string.Format writes an enum by its member name, not its numeric value, so the path
            // carries the name of the IssueOriginatorType member. Renaming a member changes the
            // URL that is sent.
            return GetResponse<bool>(string.Format("/api/issues.ashx/issues/{0}/originator/{1}", issueId, type));
        }

        public GenericEN[] GetReporters()
        {
            return GetResponse<GenericEN[]>("/api/issues.ashx/reporters");
        }

        public GenericEN[] GetProjectReporters(int projectId)
        {
            return GetResponse<GenericEN[]>(string.Format("/api/issues.ashx/projects/{0}/reporters", projectId));
        }

        public CustomFieldDataEN[] GetCustomFieldData(int issueId)
        {
            return GetResponse<CustomFieldDataEN[]>(string.Format("/api/issues.ashx/issues/{0}/customfields", issueId));
        }

        /// <summary>
        /// Integration for schema designer i.e. for inline editing custom field workflow layout
        /// </summary>
        /// <param name="schemaData"></param>
        public void UpdateColumn(SchemaColumnEN schemaData)
        {
            // Sent to a fixed path with no issue id. The schema object alone identifies the
            // column, and the response is discarded.
            GetResponse<SchemaColumnEN>("/api/issues.ashx/schemacolumn", schemaData, RestConstants.RequestType.Put);
        }
    }
}
