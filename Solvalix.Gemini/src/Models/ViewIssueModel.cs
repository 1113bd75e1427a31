/*
 * Gathers what one issue view needs: the IssueDto; option lists for groups, link types, time
 * types, resources, types and projects; the user's permission flags; a time entry; the previous
 * and next issues with the current position; custom field data; and SLA state. The main
 * constructor seeds most of this with empty defaults. The parameterless constructor chains to it
 * with a new IssueDto, so Issue is null only when null is passed in.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models
{
    public class ViewIssueModel : BaseIssueModel
    {
        /// <summary>
        /// Public fields rather than properties; the project filter starts unset and the code
        /// empty, and the constructor sets the code to empty again.
        /// </summary>
        public int?                     FilterProjectId = null;
        public string                   FilterProjectCode = string.Empty;

        public IssueDto                 Issue { get; set; }
        public string                   Attributes { get; set; }
        public string                   ContentData { get; set; }
        /// <summary>
        /// Unlike the other option lists, the constructor leaves Groups null.
        /// </summary>
        public IEnumerable<SelectListItem> Groups { get; set; }
        public IEnumerable<SelectListItem> IssueLinkTypes { get; set; }
        public IEnumerable<SelectListItem> TimeTypes { get; set; }
        public IEnumerable<SelectListItem> Resource { get; set; }
        public IssueTimeTrackingDto     TimeEntry { get; set; }
        public string                   Controller { get; set; }
        public bool                     CanDeleteIssue { get; set; }
        public bool                     CanEditIssue { get; set; }
        public bool                     CanMoveIssue { get; set; }
        public bool                     CanUserVote { get; set; }
        public bool                     CanUserSeeCommentVisibility { get; set; }
        /// <summary>
        /// Null until a caller sets it.
        /// </summary>
        public IssueVote                HasUserVoted { get; set; }
        public IEnumerable<SelectListItem>     Types { get; set; }
        public IEnumerable<SelectListItem>     Projects { get; set; }
        public bool                     RunJS { get; set; }
        public bool                     IsTimeCommentRequired { get; set; }

        /// <summary>
        /// Sets five of the six option lists to empty lists, makes a fresh time entry, sets an
        /// empty controller name and turns the comment editor on. Boolean flags that it does not
        /// touch stay false.
        /// </summary>
        public ViewIssueModel(IssueDto issue)
        {
            Issue                       = issue;
            IssueLinkTypes              = new List<SelectListItem>();
            TimeTypes                   = new List<SelectListItem>();
            Resource                    = new List<SelectListItem>();
            Types                       = new List<SelectListItem>();
            Projects                    = new List<SelectListItem>();
            TimeEntry                   = new IssueTimeTrackingDto();
            HasUserVoted                = null;
            Controller                  = "";
            FilterProjectCode           = "";
            RenderCommentEditor         = true;
            IsTimeCommentRequired       = false;
        }

        /// <summary>
        /// Chains to the main constructor with a new IssueDto, so both paths share the same
        /// defaults.
        /// </summary>
        public ViewIssueModel() : this(new IssueDto()) {}

        /// <summary>
        /// The neighbouring issues and the position within a total are unset by the constructors,
        /// so the issues are null and the counts 0 until a caller fills them.
        /// </summary>
        public Issue                    PreviousIssue { get; set; }
        public Issue                    NextIssue { get; set; }
        public int                      CurrentIssueLocation { get; set; }
        public int                      TotalIssues { get; set; }
        /// <summary>
        /// Null until set, as are SourceLink, SLAState and SlaBreachDate.
        /// </summary>
        public List<CustomFieldDataDto> ContentCustomFields { get; set; }
        public string                   SourceLink { get; set; }
        /// <summary>
        /// The only display flag that defaults to true; the three watermark flags default to false.
        /// </summary>
        public bool                     RenderCommentEditor { get; set; }
        public int                      WorkspaceId { get; set; }
        public bool                     ShowHierarchyWatermark { get; set; }
        public bool                     ShowTimeWatermark { get; set; }
        public bool                     ShowCommentWatermark { get; set; }
        public string                   SLAState { get; set; }
        public System.DateTime?         SlaBreachDate { get; set; }
    }
}
