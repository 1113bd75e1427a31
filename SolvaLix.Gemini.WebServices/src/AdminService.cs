/*
 * Wraps the admin REST endpoints under /api/admin.ashx as typed C# methods. Each method builds a
 * relative path, with the record id placed in the path when one is needed. It then hands that
 * path, an optional body and a request kind to the inherited GetResponse, which gives back the
 * typed result. The resource groups share the same shape: create posts a body to the collection
 * path, get without an argument reads the whole collection, and get with an id reads one record.
 * Update puts to the record path using the id taken from the entity itself, and delete targets the
 * record path and discards whatever comes back. No state is kept here beyond what the base class
 * holds from construction, so calls can be made in any order.
 */
using System.Collections.Generic;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;

namespace SolvaLix.Gemini.WebServices
{
	/// <summary>
	/// All connection details live in BaseService, so every method here is a thin mapping from
	/// arguments to a path and a request kind.
	/// </summary>
	public class AdminService : BaseService
	{
		/// <summary>
		/// Does not pass connection values to the base class, so the base class's parameterless
		/// constructor decides how calls from this instance are addressed and authenticated.
		/// </summary>
		public AdminService()
		{
		}

		/// <summary>
		/// Passes the four values unchanged to the base class, which holds them for every later
		/// GetResponse call made by this instance.
		/// </summary>
		public AdminService(string url, string username, string password, string apiKey)
			: base(url, username, password, apiKey)
		{
		}

        #region IssueType

        /// <summary>
        /// Posts the whole entity to the collection path, with no id in it, and returns the record
        /// as the response is read back into IssueTypeEN.
        /// </summary>
        public IssueTypeEN CreateIssueType(IssueTypeEN type)
        {
            return GetResponse<IssueTypeEN>(string.Format("/api/admin.ashx/issuetypes"), type, RestConstants.RequestType.Post);
        }
        
         /// <summary>
         /// The overload without an argument reads the full collection as an array, while the int
         /// overload below reads one record by id.
         /// </summary>
         public IssueTypeEN[] GetIssueType() 
        {
            return GetResponse<IssueTypeEN[]>(string.Format("/api/admin.ashx/issuetypes"), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// The id is formatted straight into the path, so typeId 7 requests
        /// /api/admin.ashx/issuetypes/7.
        /// </summary>
        public IssueTypeEN GetIssueType(int typeId)
        {
            return GetResponse<IssueTypeEN>(string.Format("/api/admin.ashx/issuetypes/{0}", typeId), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// The target path comes from type.TypeID rather than a separate argument, so the entity
        /// must already carry the id of the record it replaces; TypeID 4 puts to
        /// /api/admin.ashx/issuetypes/4 with the entity as the body.
        /// </summary>
        public IssueTypeEN UpdateIssueType(IssueTypeEN type)
        {
            return GetResponse<IssueTypeEN>(string.Format("/api/admin.ashx/issuetypes/{0}", type.TypeID), type, RestConstants.RequestType.Put);
        }
        
        /// <summary>
        /// Returns nothing: the response is still read as IssueTypeEN, but the value is dropped, so
        /// callers only learn of failure through whatever GetResponse raises.
        /// </summary>
        public void DeleteIssueType(int typeId)
        {
            GetResponse<IssueTypeEN>(string.Format("/api/admin.ashx/issuetypes/{0}", typeId), null, RestConstants.RequestType.Delete);

        }
        
         /// <summary>
         /// Type schemes can only be read through this class, either as the full list here or by id
         /// in the overload below.
         /// </summary>
         public IssueTypeSchemeEN[] GetIssueTypeScheme() 
        {
            return GetResponse<IssueTypeSchemeEN[]>(string.Format("/api/admin.ashx/issuetypechemes"), null, RestConstants.RequestType.Get);

        }

        public IssueTypeSchemeEN GetIssueTypeScheme(int schemeId)
        {
            // This path must stay identical to the list path above plus the id, since both
            // overloads address the same collection.
            return GetResponse<IssueTypeSchemeEN>(string.Format("/api/admin.ashx/issuetypechemes/{0}", schemeId), null, RestConstants.RequestType.Get);

        }

      #endregion IssueType


        #region IssuePriority

        /// <summary>
        /// Same create pattern as issue types: POST of the entity to the collection path, with the
        /// stored record returned.
        /// </summary>
        public IssuePriorityEN CreateIssuePriority(IssuePriorityEN priority)
        {
            return GetResponse<IssuePriorityEN>(string.Format("/api/admin.ashx/issuepriorities"), priority, RestConstants.RequestType.Post);
        }

        public IssuePriorityEN[] GetIssuePriority()
        {
            return GetResponse<IssuePriorityEN[]>(string.Format("/api/admin.ashx/issuepriorities"), null, RestConstants.RequestType.Get);

        }

         public IssuePriorityEN GetIssuePriority(int priorityId)
         {
             return GetResponse<IssuePriorityEN>(string.Format("/api/admin.ashx/issuepriorities/{0}", priorityId), null, RestConstants.RequestType.Get);

         }

         /// <summary>
         /// The id in the path is read from priority.PriorityID, so an entity with PriorityID 2
         /// updates /api/admin.ashx/issuepriorities/2.
         /// </summary>
         public IssuePriorityEN UpdateIssuePriority(IssuePriorityEN priority)
         {
             return GetResponse<IssuePriorityEN>(string.Format("/api/admin.ashx/issuepriorities/{0}", priority.PriorityID), priority, RestConstants.RequestType.Put);
         }

         /// <summary>
         /// Discards the response, as every delete method in this class does.
         /// </summary>
         public void DeleteIssuePriority(int priorityId)
         {
             GetResponse<IssuePriorityEN>(string.Format("/api/admin.ashx/issuepriorities/{0}", priorityId), null, RestConstants.RequestType.Delete);

         }
         
         public IssuePrioritySchemeEN[] GetIssuePriorityScheme() 
        {
            return GetResponse<IssuePrioritySchemeEN[]>(string.Format("/api/admin.ashx/issuepriorityschemes"), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// The parameter is named priorityId, but its value fills the scheme path, so callers must
        /// pass a priority scheme id, not a priority id.
        /// </summary>
        public IssuePrioritySchemeEN GetIssuePriorityScheme(int priorityId)
        {
            return GetResponse<IssuePrioritySchemeEN>(string.Format("/api/admin.ashx/issuepriorityschemes/{0}", priorityId), null, RestConstants.RequestType.Get);

        }

      #endregion IssuePriority

        #region IssueSeverity

        /// <summary>
        /// Severities follow the same five-method pattern as types and priorities, each path built
        /// on /api/admin.ashx/issueseverities.
        /// </summary>
        public IssueSeverityEN CreateIssueSeverity(IssueSeverityEN severity)
        {
            return GetResponse<IssueSeverityEN>(string.Format("/api/admin.ashx/issueseverities"), severity, RestConstants.RequestType.Post);
        }

        public IssueSeverityEN[] GetIssueSeverity()
        {
            return GetResponse<IssueSeverityEN[]>(string.Format("/api/admin.ashx/issueseverities"), null, RestConstants.RequestType.Get);

        }

        public IssueSeverityEN GetIssueSeverity(int severityId)
        {
            return GetResponse<IssueSeverityEN>(string.Format("/api/admin.ashx/issueseverities/{0}", severityId), null, RestConstants.RequestType.Get);

        }

        public IssueSeverityEN UpdateIssueSeverity(IssueSeverityEN severity)
        {
            // Uses severity.SeverityID for the path, so the body and the path always name the same
            // record.
            return GetResponse<IssueSeverityEN>(string.Format("/api/admin.ashx/issueseverities/{0}", severity.SeverityID), severity, RestConstants.RequestType.Put);
        }

        public void DeleteIssueSeverity(int severityId)
        {
            GetResponse<IssueSeverityEN>(string.Format("/api/admin.ashx/issueseverities/{0}", severityId), null, RestConstants.RequestType.Delete);

        }

        public IssueSeveritySchemeEN[] GetIssueSeverityScheme()
        {
            return GetResponse<IssueSeveritySchemeEN[]>(string.Format("/api/admin.ashx/issueseverityschemes"), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Reads one severity scheme; like the other scheme getters there is no matching create,
        /// update or delete here.
        /// </summary>
        public IssueSeveritySchemeEN GetIssueSeverityScheme(int severitySchemeId)
        {
            return GetResponse<IssueSeveritySchemeEN>(string.Format("/api/admin.ashx/issueseverityschemes/{0}", severitySchemeId), null, RestConstants.RequestType.Get);

        }

      #endregion IssueSeverity

        #region IssueRisk

        /// <summary>
        /// Risks follow the same create, list, read, update and delete pattern, but have no scheme
        /// getters in this class.
        /// </summary>
        public IssueRiskEN CreateIssueRisk(IssueRiskEN risk)
        {
            return GetResponse<IssueRiskEN>(string.Format("/api/admin.ashx/issuerisks"), risk, RestConstants.RequestType.Post);
        }

        public IssueRiskEN[] GetIssueRisk()
        {
            return GetResponse<IssueRiskEN[]>(string.Format("/api/admin.ashx/issuerisks"), null, RestConstants.RequestType.Get);

        }

        public IssueRiskEN GetIssueRisk(int riskId)
        {
            return GetResponse<IssueRiskEN>(string.Format("/api/admin.ashx/issuerisks/{0}", riskId), null, RestConstants.RequestType.Get);

        }

        public IssueRiskEN UpdateIssueRisk(IssueRiskEN risk)
        {
            // The record is chosen by risk.RiskID, so an entity with RiskID 3 updates
            // /api/admin.ashx/issuerisks/3.
            return GetResponse<IssueRiskEN>(string.Format("/api/admin.ashx/issuerisks/{0}", risk.RiskID), risk, RestConstants.RequestType.Put);
        }

        public void DeleteIssueRisk(int riskId)
        {
            GetResponse<IssueRiskEN>(string.Format("/api/admin.ashx/issuerisks/{0}", riskId), null, RestConstants.RequestType.Delete);

        }

        #endregion IssueRisk

        #region IssueLinkTypeEN

        /// <summary>
        /// Link types live under the issuelinks path even though the entity is a link type, so all
        /// five link-type methods share that base.
        /// </summary>
        public IssueLinkTypeEN CreateIssueLinkType(IssueLinkTypeEN link)
        {
            return GetResponse<IssueLinkTypeEN>(string.Format("/api/admin.ashx/issuelinks"), link, RestConstants.RequestType.Post);
        }

        public IssueLinkTypeEN[] GetIssueLinkType()
        {
            return GetResponse<IssueLinkTypeEN[]>(string.Format("/api/admin.ashx/issuelinks"), null, RestConstants.RequestType.Get);

        }

        public IssueLinkTypeEN GetIssueLinkType(int linkTypeId)
        {
            return GetResponse<IssueLinkTypeEN>(string.Format("/api/admin.ashx/issuelinks/{0}", linkTypeId), null, RestConstants.RequestType.Get);

        }

        public IssueLinkTypeEN UpdateIssueLinkType(IssueLinkTypeEN link)
        {
            // The path id comes from link.LinkTypeID.
            return GetResponse<IssueLinkTypeEN>(string.Format("/api/admin.ashx/issuelinks/{0}", link.LinkTypeID), link, RestConstants.RequestType.Put);
        }

        public void DeleteIssueLinkType(int linkTypeId)
        {
            GetResponse<IssueLinkTypeEN>(string.Format("/api/admin.ashx/issuelinks/{0}", linkTypeId), null, RestConstants.RequestType.Delete);

        }

        #endregion IssueLinkTypeEN

        #region IssueResolution

        /// <summary>
        /// Resolutions use the issueresolutions collection path for create and list, and that path
        /// plus the id for single records.
        /// </summary>
        public IssueResolutionEN CreateIssueResolution(IssueResolutionEN resolution)
        {
            return GetResponse<IssueResolutionEN>(string.Format("/api/admin.ashx/issueresolutions"), resolution, RestConstants.RequestType.Post);
        }

        public IssueResolutionEN[] GetIssueResolution()
        {
            return GetResponse<IssueResolutionEN[]>(string.Format("/api/admin.ashx/issueresolutions"), null, RestConstants.RequestType.Get);

        }

        public IssueResolutionEN GetIssueResolution(int resolutionId)
        {
            return GetResponse<IssueResolutionEN>(string.Format("/api/admin.ashx/issueresolutions/{0}", resolutionId), null, RestConstants.RequestType.Get);

        }

        public IssueResolutionEN UpdateIssueResolution(IssueResolutionEN resolution)
        {
            // resolution.ResolutionID selects the record to replace.
            return GetResponse<IssueResolutionEN>(string.Format("/api/admin.ashx/issueresolutions/{0}", resolution.ResolutionID), resolution, RestConstants.RequestType.Put);
        }

        public void DeleteIssueResolution(int resolutionId)
        {
            GetResponse<IssueResolutionEN>(string.Format("/api/admin.ashx/issueresolutions/{0}", resolutionId), null, RestConstants.RequestType.Delete);

        }

        #endregion IssueResolution

        #region IssueStatus

        /// <summary>
        /// Statuses use the singular path segment issuestatus for both the collection and single
        /// records.
        /// </summary>
        public IssueStatusEN CreateIssueStatus(IssueStatusEN status)
        {
            return GetResponse<IssueStatusEN>(string.Format("/api/admin.ashx/issuestatus"), status, RestConstants.RequestType.Post);
        }

        public IssueStatusEN[] GetIssueStatus()
        {
            return GetResponse<IssueStatusEN[]>(string.Format("/api/admin.ashx/issuestatus"), null, RestConstants.RequestType.Get);

        }

        public IssueStatusEN GetIssueStatus(int statusId)
        {
            return GetResponse<IssueStatusEN>(string.Format("/api/admin.ashx/issuestatus/{0}", statusId), null, RestConstants.RequestType.Get);

        }

        public IssueStatusEN UpdateIssueStatus(IssueStatusEN status)
        {
            // status.StatusID selects the record; the entity is sent as the body.
            return GetResponse<IssueStatusEN>(string.Format("/api/admin.ashx/issuestatus/{0}", status.StatusID), status, RestConstants.RequestType.Put);
        }

        public void DeleteIssueStatus(int statusId)
        {
            GetResponse<IssueStatusEN>(string.Format("/api/admin.ashx/issuestatus/{0}", statusId), null, RestConstants.RequestType.Delete);

        }

        #endregion IssueStatus

        #region IssueWorkflow

        /// <summary>
        /// Workflows are read-only through this class: there are list, by-id, by-project and
        /// by-issue-type lookups but no writes.
        /// </summary>
        public IssueWorkflowEN[] GetWorkflows()
        {
            return GetResponse<IssueWorkflowEN[]>(string.Format("/api/admin.ashx/workflows"), null, RestConstants.RequestType.Get);

        }

        public IssueWorkflowEN GetWorkflow(int workflowId)
        {
            return GetResponse<IssueWorkflowEN>(string.Format("/api/admin.ashx/workflows/{0}", workflowId), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Looks the workflow up by project rather than by workflow id, so projectId 12 requests
        /// /api/admin.ashx/workflows/projects/12.
        /// </summary>
        public IssueWorkflowEN GetProjectWorkflow(int projectId)
        {
            return GetResponse<IssueWorkflowEN>(string.Format("/api/admin.ashx/workflows/projects/{0}", projectId), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// This lookup uses a path outside the workflows prefix, with the type id in the middle, so
        /// typeId 5 requests /api/admin.ashx/type/5/typeworkflow.
        /// </summary>
        public IssueWorkflowEN GetIssueTypeWorkflow(int typeId)
        {
            return GetResponse<IssueWorkflowEN>(string.Format("/api/admin.ashx/type/{0}/typeworkflow", typeId), null, RestConstants.RequestType.Get);

        }

        #endregion IssueWorkflow

        #region GlobalSecuritySchemeEN

        /// <summary>
        /// Security schemes have full create, read, update and delete, all built on the
        /// securityschemes path.
        /// </summary>
        public GlobalSecuritySchemeEN CreateSecurityScheme(GlobalSecuritySchemeEN scheme)
        {
            return GetResponse<GlobalSecuritySchemeEN>(string.Format("/api/admin.ashx/securityschemes"), scheme, RestConstants.RequestType.Post);
        }

        public GlobalSecuritySchemeEN[] GetSecuritySchemes()
        {
            return GetResponse<GlobalSecuritySchemeEN[]>(string.Format("/api/admin.ashx/securityschemes"), null, RestConstants.RequestType.Get);

        }

        public GlobalSecuritySchemeEN GetSecurityScheme(int schemeId)
        {
            return GetResponse<GlobalSecuritySchemeEN>(string.Format("/api/admin.ashx/securityschemes/{0}", schemeId), null, RestConstants.RequestType.Get);

        }

        public GlobalSecuritySchemeEN UpdateSecurityScheme(GlobalSecuritySchemeEN scheme)
        {
            // scheme.SchemeID picks the record to update.
            return GetResponse<GlobalSecuritySchemeEN>(string.Format("/api/admin.ashx/securityschemes/{0}", scheme.SchemeID), scheme, RestConstants.RequestType.Put);
        }

        public void DeleteSecurityScheme(int schemeId)
        {
            GetResponse<GlobalSecuritySchemeEN>(string.Format("/api/admin.ashx/securityschemes/{0}", schemeId), null, RestConstants.RequestType.Delete);
        
        }

        #endregion GlobalSecuritySchemeEN

        #region FieldVisibilitySchemeEN

        /// <summary>
        /// The create, edit and view stage getters differ only in the first path segment and take
        /// an issue type id, not a scheme id; issueTypeId 9 here requests
        /// /api/admin.ashx/createfieldvisibility/issuetype/9.
        /// </summary>
        public FieldVisibilitySchemeEN GetCreateStageFieldVisibiltyScheme(int issueTypeId)
        {
            return GetResponse<FieldVisibilitySchemeEN>(string.Format("/api/admin.ashx/createfieldvisibility/issuetype/{0}", issueTypeId)
                , null, RestConstants.RequestType.Get);
        }

        public FieldVisibilitySchemeEN GetEditStageFieldVisibiltyScheme(int issueTypeId)
        {
            return GetResponse<FieldVisibilitySchemeEN>(string.Format("/api/admin.ashx/editfieldvisibility/issuetype/{0}", issueTypeId)
                , null, RestConstants.RequestType.Get);
        }

        public FieldVisibilitySchemeEN GetViewStageFieldVisibiltyScheme(int issueTypeId)
        {
            return GetResponse<FieldVisibilitySchemeEN>(string.Format("/api/admin.ashx/viewfieldvisibility/issuetype/{0}", issueTypeId)
                , null, RestConstants.RequestType.Get);
        }

        /// <summary>
        /// Reads a visibility scheme by its own id, unlike the three stage getters above, which go
        /// through an issue type.
        /// </summary>
        public FieldVisibilitySchemeEN GetFieldVisibiltyScheme(int schemeId)
        {
            // An id of 0 is replaced with -1 before formatting, so 0 requests
            // /api/admin.ashx/fieldvisibility/-1 while 6 requests
            // /api/admin.ashx/fieldvisibility/6; callers that pass 0 never hit the bare collection
            // path.
            return GetResponse<FieldVisibilitySchemeEN>(string.Format("/api/admin.ashx/fieldvisibility/{0}", 
                        schemeId == 0 ? -1 : schemeId), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Lists all field visibility schemes; this class offers no writes for them.
        /// </summary>
        public FieldVisibilitySchemeEN[] GetFieldVisibiltySchemes()
        {
            return GetResponse<FieldVisibilitySchemeEN[]>(string.Format("/api/admin.ashx/fieldvisibility"), null, RestConstants.RequestType.Get);

        }

        #endregion FieldVisibilitySchemeEN

        #region Information

        /// <summary>
        /// Returns the server configuration as one object; there is no id and no body.
        /// </summary>
        public GeminiConfigurationEN GetConfiguration()
        {
            return GetResponse<GeminiConfigurationEN>(string.Format("/api/admin.ashx/configuration"), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Returns a ProductInformation object; as with configuration, no argument is sent.
        /// </summary>
        public ProductInformation GetProductInformation()
        {
            return GetResponse<ProductInformation>(string.Format("/api/admin.ashx/information"), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Returns the response as a string rather than an entity, so callers receive the language
        /// XML text to parse themselves.
        /// </summary>
        public string GetXmlLanguageFile(string languageCode)
        {
            return GetResponse<string>(string.Format("/api/admin.ashx/language/{0}", languageCode), null, RestConstants.RequestType.Get);

        }

        /// <summary>
        /// Same path as the plain language file with the query flag override appended, so "fr"
        /// requests /api/admin.ashx/language/fr?override.
        /// </summary>
        public string GetXmlLanguageOverideFile(string languageCode)
        {
            return GetResponse<string>(string.Format("/api/admin.ashx/language/{0}?override", languageCode), null, RestConstants.RequestType.Get);

        }
        #endregion Information

        #region Mailbox

        /// <summary>
        /// Mailboxes use the singular mailbox path for the collection as well as for single
        /// records.
        /// </summary>
        public MailboxEN CreateMailbox(MailboxEN box)
        {
            return GetResponse<MailboxEN>(string.Format("/api/admin.ashx/mailbox"), box, RestConstants.RequestType.Post);
        }

        public MailboxEN[] GetMailbox()
        {
            return GetResponse<MailboxEN[]>(string.Format("/api/admin.ashx/mailbox"), null, RestConstants.RequestType.Get);

        }

        public MailboxEN GetMailbox(int boxId)
        {
            return GetResponse<MailboxEN>(string.Format("/api/admin.ashx/mailbox/{0}", boxId), null, RestConstants.RequestType.Get);

        }

        public MailboxEN UpdateMailbox(MailboxEN box)
        {
            // The record id is read from box.POPMailboxId, which differs from the naming pattern
            // of the other entities' id properties.
            return GetResponse<MailboxEN>(string.Format("/api/admin.ashx/mailbox/{0}", box.POPMailboxId), box, RestConstants.RequestType.Put);
        }

        public void DeleteMailbox(int boxId)
        {
            GetResponse<MailboxEN>(string.Format("/api/admin.ashx/mailbox/{0}", boxId), null, RestConstants.RequestType.Delete);
        
        }

        #endregion Mailbox

        #region IssueTimeType

        /// <summary>
        /// Time types are read-only here, either one by id or the full list in the overload below.
        /// </summary>
        public IssueTimeTypeEN GetIssueTimeType(int timeTypeId)
        {
            return GetResponse<IssueTimeTypeEN>(string.Format("/api/admin.ashx/issuetimetype/{0}", timeTypeId), null, RestConstants.RequestType.Get);
        }

        public IssueTimeTypeEN[] GetIssueTimeType()
        {
            return GetResponse<IssueTimeTypeEN[]>(string.Format("/api/admin.ashx/issuetimetype"), null, RestConstants.RequestType.Get);

        }

        #endregion IssueTimeType

        #region Labels

        /// <summary>
        /// Returns a List rather than an array, unlike every other collection getter in this class.
        /// </summary>
        public List<ProjectLabelEN> GetProjectLabels() 
        {
            return GetResponse<List<ProjectLabelEN>>(string.Format("/api/admin.ashx/labels"), null, RestConstants.RequestType.Get);

        }

        #endregion Labels


        #region Testing Hooks

        /// <summary>
        /// Each test hook calls the same test path with a different request kind and reports the
        /// outcome as a string.
        /// </summary>
        public string TestGet()
        {
            // Any exception from GetResponse is swallowed, so the hook never throws.
            try
            {
                return GetResponse<string>("/api/admin.ashx/test", null, RestConstants.RequestType.Get);
            }
            catch
            {
            }
            // Reached only after an exception, so the caller cannot tell a failed call from one
            // whose response itself read back as null.
            return null;
        }

        public string TestPost()
        {
            try
            {
                // Sends the literal string "test" as the body so the POST carries content.
                return GetResponse<string>("/api/admin.ashx/test", "test", RestConstants.RequestType.Post);
            }
            catch
            {
            }
            return null;

        }

        /// <summary>
        /// Mirrors TestPost with a PUT, sending the same "test" body to the same path.
        /// </summary>
        public string TestPut()
        {
            try
            {
                return GetResponse<string>("/api/admin.ashx/test", "test", RestConstants.RequestType.Put);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike the other hooks it cannot return the server reply, because the response is
        /// discarded.
        /// </summary>
        public string TestDelete()
        {
            try
            {
                GetResponse<string>("/api/admin.ashx/test", null, RestConstants.RequestType.Delete);
                // A fixed marker, returned only when GetResponse completes without throwing.
                return "OK";
            }
            catch
            {
            }
            // Null here means the DELETE threw, since success always returns "OK" above.
            return null;

        }

        #endregion Testing Hooks
    }
}
