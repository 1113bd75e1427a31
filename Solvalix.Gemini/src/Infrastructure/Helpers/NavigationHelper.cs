/*
 * Builds relative and absolute links to project pages, workspace views, issues, attachments and
 * documents. Each method is static and keeps no state. Most results are relative paths, and
 * absolute links are made by putting userContext.Url or a caller's baseUrl in front without adding
 * a separator. The Get*Url overloads that take a UserContext pass in its Url and its Card.Id, so
 * issue links land in the signed-in user's current workspace card.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    /// <summary>
    /// Holds no fields, so any method can be called in any order without setup.
    /// </summary>
    public class NavigationHelper
    {
        /// <summary>
        /// Returns true for exactly the twenty page types listed. Every other value returns false,
        /// including Dashboard and ProjectList, even though GetProjectPageUrl builds paths for
        /// both.
        /// </summary>
        public static bool IsProjectPage(ProjectTemplatePageType pageType)
        {
            switch (pageType)
            {
                case ProjectTemplatePageType.Custom:
                case ProjectTemplatePageType.Items:
                case ProjectTemplatePageType.Board:
                case ProjectTemplatePageType.Roadmap:
                case ProjectTemplatePageType.Progress:
                case ProjectTemplatePageType.Burndown:
                case ProjectTemplatePageType.Reports:
                case ProjectTemplatePageType.ProjectActivity:
                case ProjectTemplatePageType.Testing:
                case ProjectTemplatePageType.Docs:
                case ProjectTemplatePageType.Planner:
                case ProjectTemplatePageType.Timeline:  
                case ProjectTemplatePageType.ProjectActivityOverdue:
                case ProjectTemplatePageType.ProjectActivityToday:
                case ProjectTemplatePageType.ProjectActivityOpened:
                case ProjectTemplatePageType.ProjectActivityClosed:
                case ProjectTemplatePageType.ProjectActivityTomorrow:
                case ProjectTemplatePageType.Workload:
                case ProjectTemplatePageType.Resources:
                case ProjectTemplatePageType.Calendar:  
                    return true;
            }

            return false;
        }

        public static string GetProjectAuthorityUrl(UserContext userContext, ProjectDto project, ProjectTemplatePageType page, string appId = "", string controlId = "")
            => $"{userContext.Url}{GetProjectPageUrl(project, page, appId, controlId)}";

        /// <summary>
        /// The issue's project and its as-of time come from the DTO, and the workspace card comes
        /// from the user's current Card.
        /// </summary>
        public static string GetIssueUrl(UserContext userContext, IssueDto issue) 
            => $"{userContext.Url}{GetIssuePageUrl(issue, userContext.Card.Id)}";

     

        /// <summary>
        /// Passing a null asOf means no "?asof=" query is added, so the link shows the item's
        /// current state.
        /// </summary>
        public static string GetIssueUrl(UserContext userContext, int projectId, string projectCode, int issueId)
            => GetIssueUrl(userContext, projectId, projectCode, issueId, null);

        public static string GetIssueUrl(UserContext userContext, int projectId, string projectCode, int issueId, DateTime? asOf)
            => $"{userContext.Url}{GetIssuePageUrl(projectId, projectCode, issueId, userContext.Card.Id, string.Empty, asOf)}";

        /// <summary>
        /// A control link wins over everything else. Next, a Custom card that has its own Url
        /// returns that Url exactly as stored, with no prefix. Only then is the card type mapped.
        /// </summary>
        public static string GetWorkspaceUrl(NavigationCard card, string appId = "", string controlId = "")
        {
            if (controlId.HasValue())
                return $"app/{appId}/{controlId}";

            if (card.CardType == ProjectTemplatePageType.Custom && card.Url.HasValue())
                return card.Url;

            // Reaching here means controlId.HasValue() was false, so the overload below decides by
            // page type alone.
            return GetWorkspaceUrl(card.CardType, appId, controlId);
        }

        /// <summary>
        /// Maps a page type to a workspace-relative segment. Any type not named, such as Roadmap,
        /// Items or Custom, falls to "items". appId is used only when controlId.HasValue() is true.
        /// </summary>
        public static string GetWorkspaceUrl(ProjectTemplatePageType page, string appId = "", string controlId = "")
        {
            // Every branch of the switch overwrites this value, so the empty start is never
            // returned.
            var url = string.Empty;

            if (controlId.HasValue())
                return $"app/{appId}/{controlId}";

            switch (page)
            {
                // The board page (Planner.Planner) carries the Planner page type.
                case ProjectTemplatePageType.Planner:
                case ProjectTemplatePageType.Board:
                    url = "board";
                    break;

                // The workspace menu's Progress page is the burndown (Progress.DefaultBurndown).
                case ProjectTemplatePageType.Progress:
                case ProjectTemplatePageType.Burndown:
                    url = "progress/burndown";
                    break;   
                     
                case ProjectTemplatePageType.Timeline:
                    url = "timeline";
                    break;
                    
                case ProjectTemplatePageType.Calendar:
                    url = "calendar";
                    break;

                case ProjectTemplatePageType.Dashboard:
                    url = "dashboard";
                    break;

                default:
                    url = "items";
                    break;
            }

            return url;
        }

        /// <summary>
        /// Some routes carry EscapedCode plus Id and others only Id. With code "ABC" and id 7, Docs
        /// gives "project/ABC/7/documents" while Items gives "project/7/items". A type with no
        /// case, such as Planner or Workload, returns an empty string.
        /// </summary>
        public static string GetProjectPageUrl(ProjectDto project, ProjectTemplatePageType page, string appId = "", string controlId = "")
        {
            var url = string.Empty;

            // Every case except ProjectList reads project.Entity, so project must be non-null for
            // those pages.
            switch (page)
            {
                case ProjectTemplatePageType.ProjectActivity:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity";
                    break;

                case ProjectTemplatePageType.ProjectActivityOverdue:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity/overdue";
                    break;

                case ProjectTemplatePageType.ProjectActivityToday:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity/due-today";
                    break;

                case ProjectTemplatePageType.ProjectActivityTomorrow:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity/due-tomorrow";
                    break;

                case ProjectTemplatePageType.ProjectActivityOpened:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity/opened-recently";
                    break;

                case ProjectTemplatePageType.ProjectActivityClosed:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/activity/closed-recenctly";
                    break;

                case ProjectTemplatePageType.Burndown:
                    url = $"project/{project.Entity.Id}/progress/burndown";
                    break;

                // This project-menu calendar route uses only the id. GetCalendarPageUrl below also
                // puts in the escaped code.
                case ProjectTemplatePageType.Calendar:
                    url = $"project/{project.Entity.Id}/calendar";
                    break;

                case ProjectTemplatePageType.Progress:                                                                                        
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/progress/changelog";
                    break;
               
                case ProjectTemplatePageType.Docs:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/documents";
                    break;
                
                case ProjectTemplatePageType.Items:                                                                                          
                    url = $"project/{project.Entity.Id}/items";
                    break;

                case ProjectTemplatePageType.Board:
                    url = $"project/{project.Entity.Id}/board";
                    break;

                case ProjectTemplatePageType.Reports:   
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/report";
                    break;

                case ProjectTemplatePageType.Roadmap:                                                                                        
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/progress/roadmap";
                    break;

                case ProjectTemplatePageType.Testing:                                                                                          
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/testing";
                    break;

                case ProjectTemplatePageType.Timeline:
                    url = $"project/{project.Entity.Id}/timeline"; 
                    break;

                // The dashboard is the project root, with no trailing segment.
                case ProjectTemplatePageType.Dashboard:
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}";
                    break;

                // controlId becomes the last segment. When it is empty, the path ends in
                // "custom/".
                case ProjectTemplatePageType.Custom: 
                    url = $"project/{project.Entity.EscapedCode}/{project.Entity.Id}/custom/{controlId}";
                    break;
                // This is the only case that ignores project entirely.
                case ProjectTemplatePageType.ProjectList:                                                                                      
                    url = $"projects";
                    break;
            }

            return url;
        }

        /// <summary>
        /// Takes the project id and code from issue.Project and the item id from issue.Entity, and
        /// forwards issue.AsOf so historical views keep their time.
        /// </summary>
        public static string GetIssuePageUrl(IssueDto issue, int cardId, string baseUrl = "")
        {
            return GetIssuePageUrl(issue.Project.Id, issue.Project.EscapedCode, issue.Entity.Id, cardId, baseUrl, issue.AsOf);
        }
        public static string GetIssuePageUrl(int projectId, string projectCode, int issueId, int cardId, string baseUrl = "", DateTime? asOf = null)
        {
            // The query string is built only when asOf has a value, using a fixed 24-hour pattern
            // so the time of day is kept.
            string asOfText = asOf.HasValue ? "?asof=" + asOf.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;

            // With cardId 3, issueId 42, an empty baseUrl and no asOf, the result is
            // "workspace/3/item/42".
            return $"{baseUrl}workspace/{cardId}/item/{issueId}{asOfText}";
             
        }

        public static string GetIssuesPageUrl(int cardId, string baseUrl = "") => $"{baseUrl}workspace/{cardId}/items";
                 
        public static string GetAttachmentCustomFieldUrl(int projectId, string projectCode, int issueId, int cardId, string fileName, int customFieldDataId) => GetAttachmentCustomFieldUrl(projectId, projectCode, issueId, cardId, fileName, customFieldDataId, null);

        /// <summary>
        /// The issue page URL is requested without asOf on purpose. Otherwise "?asof=..." would
        /// land in the middle of the path. Instead asOf is added at the end with "&amp;", because
        /// "?customfielddataid=" has already started the query. For example, card 3, issue 42 and
        /// data id 9 give "workspace/3/item/42/customfield/attachment?customfielddataid=9".
        /// </summary>
        public static string GetAttachmentCustomFieldUrl(int projectId, string projectCode, int issueId, int cardId, string fileName, int customFieldDataId, DateTime? asOf) => $"{GetIssuePageUrl(projectId, projectCode, issueId, cardId, string.Empty)}/customfield/attachment?customfielddataid={customFieldDataId}{(asOf.HasValue ? "&asof=" + asOf.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty)}";

        /// <summary>
        /// projectCode is inserted as given, not taken from an escaped field, and the project id
        /// comes from the attachment itself.
        /// </summary>
        public static string GetTestAttachmentUrl(TestAttachment attachment, string projectCode, string baseUrl) => $"{baseUrl}project/{projectCode}/{attachment.ProjectId}/test/attachment?id={attachment.Id}";

        public static string GetCalendarPageUrl(ProjectDto currentProject, string baseUrl ="") => $"{baseUrl}project/{currentProject.Entity.EscapedCode}/{currentProject.Entity.Id}/calendar";

        public static string GetReportsPageUrl(ProjectDto currentProject, string baseUrl ="") => $"{baseUrl}project/{currentProject.Entity.EscapedCode}/{currentProject.Entity.Id}/reports";
        
        public static string GetDocumentsPageUrl(ProjectDto currentProject, string baseUrl = "") => $"{baseUrl}project/{currentProject.Entity.EscapedCode}/{currentProject.Entity.Id}/documents";

        /// <summary>
        /// Builds on GetDocumentsPageUrl, so the same baseUrl prefix and escaped code apply,
        /// followed by "/download/{id}".
        /// </summary>
        public static string GetDocumentsDownloadUrl(ProjectDto project, ProjectDocument entity, string baseUrl = "") => $"{GetDocumentsPageUrl(project,baseUrl)}/download/{entity.Id}";

        /// <summary>
        /// The item's watch link for the signed-in user (item/addwatcher/{issueid}/0), which
        /// follows the issue or, if the user already follows it, stops following it.
        /// </summary>
        public static string GetFollowUrl(UserContext userContext, IssueDto issue) => $"{userContext.Url}project/{issue.Entity.ProjectId}/item/addwatcher/{issue.Entity.Id}/0";

        
    }
}
