/*
 * Compares two snapshots of an issue and writes one audit record for each attribute that differs,
 * through a family of LogChange overloads. The overloads turn ids and values into strings and end
 * in one of three writers that call GeminiContext.IssueAudits.Create. GenerateAudit fills the
 * issue, project and current user onto a single IssueAudit, then passes that same instance to
 * every LogChange call, and each call overwrites its attribute, id and value fields before
 * creating. Other callers can build the starting object with GetIssueAuditObject and call
 * LogChange themselves. GetSLAName turns SLA status numbers into the colour labels used in SLA
 * records.
 */
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using System;
using System.Collections.Generic;
using System.Web;
using Permissions = Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    /// <summary>
    /// Gets its cache, user context and data context from BaseManager, and reaches storage only
    /// through GeminiContext.
    /// </summary>
    public class IssueAuditManager:BaseManager
    {
        /// <summary>
        /// Copies the three shared services from an existing manager, so both managers work against
        /// the same cache, user and data context.
        /// </summary>
        public IssueAuditManager(BaseManager manager):this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {

        }
        public IssueAuditManager(ICacheContainer cache, Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {

        }

        /// <summary>
        /// Expects before and after to describe the same issue, because the issue and project ids
        /// come from before alone. After a project move, every record is still filed under the old
        /// project id. Records are created in the order of the checks below.
        /// </summary>
        public void GenerateAudit(IssueDto before, IssueDto after)
        {
            var audit = new IssueAudit();
                    audit.IssueId = before.Id;
                    audit.ProjectId = before.Entity.ProjectId;
                    audit.UserId = UserContext.User.Entity.Id;
                    audit.Fullname = UserContext.User.Fullname;
            // Compares the stored entity fields but logs the display values, so the record shows
            // readable text while the test uses the raw data.
            if (before.Entity.Title != after.Entity.Title)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Title, string.Empty, string.Empty, before.Title, after.Title);
                }

                if (before.Entity.Description != after.Entity.Description)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Description, string.Empty, string.Empty, before.Description, after.Description);
                }

                if (before.Entity.TypeId != after.Entity.TypeId)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Type, before.Entity.TypeId, after.Entity.TypeId, before.Type, after.Type);
                }

                if ((before.Entity.StatusId != after.Entity.StatusId))
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Status, before.Entity.StatusId, after.Entity.StatusId, before.Status, after.Status);
                }

                if ((before.Entity.ResolutionId != after.Entity.ResolutionId))
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Resolution, before.Entity.ResolutionId, after.Entity.ResolutionId, before.Resolution, after.Resolution);
                }

                if (before.Entity.PriorityId != after.Entity.PriorityId)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Priority, before.Entity.PriorityId, after.Entity.PriorityId, before.Priority, after.Priority);
                }

                if (before.Entity.SeverityId != after.Entity.SeverityId)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Severity, before.Entity.SeverityId, after.Entity.SeverityId, before.Severity, after.Severity);
                }

                if (before.Entity.FixedInVersionId != after.Entity.FixedInVersionId)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.FixedInVersion, before.Entity.FixedInVersionId, after.Entity.FixedInVersionId, before.FixedInVersion, after.FixedInVersion);
                }

                if (before.Entity.PercentComplete != after.Entity.PercentComplete)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.PercentComplete, before.Entity.PercentComplete, after.Entity.PercentComplete, before.Entity.PercentComplete, after.PercentComplete);
                }

                if (before.EstimatedEffort != after.EstimatedEffort)
                {
                    // Effort, dates and points have no id, so the literal zeros pass through the
                    // int overload and are stored as "0" in both id fields.
                    LogChange(audit, Permissions.ItemAttributeVisibility.EstimatedEffort, 0, 0, before.EstimatedEffort, after.EstimatedEffort);
                }
                
                // Compares the date values themselves, but the record keeps the formatted date
                // strings.
                if (before.StartDate != after.StartDate)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.StartDate, 0, 0, before.StartDateString, after.StartDateString);
                }
                if (before.DueDate != after.DueDate)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.DueDate, 0, 0, before.DueDateString, after.DueDateString);
                }
                
                if (before.Entity.Points != after.Entity.Points)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Points, 0, 0, before.Points, after.Points);
                }

                if (before.Entity.ReportedBy != after.Entity.ReportedBy)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Reporter, before.Entity.ReportedBy, after.Entity.ReportedBy, before.Reporter, after.Reporter);
                }
                
                // Calls instance Equals, so ComponentNames, AffectedVersionNumbers and
                // ResourceNames must not be null on before. Because the comparison ignores case,
                // renaming "ui" to "UI" writes no record.
                if (!before.ComponentNames.Equals(after.ComponentNames, StringComparison.InvariantCultureIgnoreCase))
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Component, 0, 0, before.ComponentNames, after.ComponentNames);
                }

                if (!before.AffectedVersionNumbers.Equals(after.AffectedVersionNumbers, StringComparison.InvariantCultureIgnoreCase))
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.AffectedVersion, 0, 0, before.AffectedVersionNumbers, after.AffectedVersionNumbers);
                }

                if (!before.ResourceNames.Equals(after.ResourceNames, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the first resource of each side becomes the id, or 0 when the list is
                    // empty. For example, going from assignees [5, 9] to [9] stores IdBefore "5"
                    // and IdAfter "9", while the value fields hold the full name lists.
                    LogChange(audit, Permissions.ItemAttributeVisibility.Assignees, before.Entity.GetResources().Count > 0 ? before.Entity.GetResources()[0] : 0, after.Entity.GetResources().Count > 0 ? after.Entity.GetResources()[0] : 0, before.ResourceNames, after.ResourceNames);
                }

                if (before.Entity.Visibility != after.Entity.Visibility)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Visibility, before.Entity.Visibility, after.Entity.Visibility, before.Visibility, after.Visibility);
                }

                if (before.Entity.SLAId != after.Entity.SLAId)
                {
                    // An issue with no SLA object is recorded with an empty name rather than
                    // failing on a null SLA.
                    LogChange(audit, Commons.Permissions.ItemAttributeVisibility.SLA, before.Entity.SLAId, after.Entity.SLAId, before.SLA == null ? string.Empty : before.SLA.Name, after.SLA == null ? string.Empty : after.SLA.Name);
                }

                // Writes exactly one record per status change, and the checks on the new status
                // come first. Moving from paused to stopped logs "Stopped", and leaving either
                // state for any other logs "Resumed". Only the remaining cases use colour names:
                // for example, 2 to 1 stores ids "2" and "1" with values "Amber" and "Red".
                if (before.Entity.SLAStatus != after.Entity.SLAStatus)
                {
                    if (after.Entity.SLAStatus == Constants.SLAStatusPauseClock)
                    {
                        // Passing string ids selects the plain string overload, so the word itself
                        // fills both the id and the value field.
                        LogChange(audit, Commons.Permissions.ItemAttributeVisibility.SLA, string.Empty, "Paused", string.Empty, "Paused");
                    }
                    else if (after.Entity.SLAStatus == Constants.SLAStatusStopClock)
                    {
                        LogChange(audit, Commons.Permissions.ItemAttributeVisibility.SLA, string.Empty, "Stopped", string.Empty, "Stopped");
                    }
                    else if (before.Entity.SLAStatus == Constants.SLAStatusStopClock || before.Entity.SLAStatus == Constants.SLAStatusPauseClock)
                    {
                        LogChange(audit, Commons.Permissions.ItemAttributeVisibility.SLA, string.Empty, "Resumed", string.Empty, "Resumed");
                    }
                    else
                    {
                        // A null status becomes id "0" through GetValueOrDefault, while GetSLAName
                        // gives an empty name for it.
                        LogChange(audit, Commons.Permissions.ItemAttributeVisibility.SLA, before.Entity.SLAStatus.GetValueOrDefault(), after.Entity.SLAStatus.GetValueOrDefault(), GetSLAName(before.Entity.SLAStatus), GetSLAName(after.Entity.SLAStatus));
                    }
                }

                if (before.ProjectCode != after.ProjectCode)
                {
                    // The test uses the project code, but the record stores the project ids from
                    // the two Project objects as its ids.
                    LogChange(audit, Commons.Permissions.ItemAttributeVisibility.Project, before.Project.Id, after.Project.Id, before.ProjectCode, after.ProjectCode);
                }

                // GetValueOrDefault makes null and 0 compare equal, so clearing a parent that was
                // stored as 0 writes no record.
                if (before.ParentIssueId.GetValueOrDefault() != after.ParentIssueId.GetValueOrDefault())
                {
                    string beforeParent = string.Empty;
                    string afterParent = string.Empty;
                    if (before.ParentIssueId != null && before.ParentIssueId > 0)
                    {
                        // Loads the parent issue and then its project to build a key in the form
                        // code-id; a project coded ABC and issue 42 give "ABC-42".
                        var beforeIssue = GeminiContext.Issues.Get(before.ParentIssueId.Value);
                        beforeParent = string.Format("{0}-{1}", GeminiContext.Projects.Get(beforeIssue.ProjectId).Code, beforeIssue.Id);
                    }
                    if (after.ParentIssueId != null && after.ParentIssueId > 0)
                    {
                        var afterIssue = GeminiContext.Issues.Get(after.ParentIssueId.Value);
                        afterParent = string.Format("{0}-{1}", GeminiContext.Projects.Get(afterIssue.ProjectId).Code, afterIssue.Id);
                    }
                    // These ids are nullable, so the int? overload is chosen, and a missing parent
                    // is stored as an empty id string.
                    LogChange(audit, Commons.Permissions.ItemAttributeVisibility.ParentIssue, before.ParentIssueId, after.ParentIssueId, beforeParent, afterParent);
                }

                if (before.Entity.Repeated != after.Entity.Repeated)
                {
                    LogChange(audit, Permissions.ItemAttributeVisibility.Repeated, string.Empty, string.Empty, before.Repeated, after.Repeated);
                }
                            
                
        }

        /// <summary>
        /// Maps status numbers to labels: 3 and -1 give Green, 2 gives Amber, 1 gives Red and 0
        /// gives Breached. Null or any other number gives an empty string.
        /// </summary>
        private string GetSLAName(int? slaStatus)
        {
            if (!slaStatus.HasValue)
                return string.Empty;
            switch(slaStatus.Value)
            {
                case 3:
                case -1:
                    return "Green";
                 
                case 2:
                    return "Amber";

                case 1:
                    return "Red";

                case 0:
                    return "Breached";


            }

            return string.Empty;
        }
        /// <summary>
        /// A null id becomes an empty string here, because ToString on an empty nullable returns
        /// "".
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, int? beforeId, int? afterId, string before, string after)
        {
            LogChange(audit, attribute, beforeId.ToString(), afterId.ToString(), before, after);
        }

        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, int beforeId, int afterId, string before, string after)
        {
            LogChange(audit, attribute, beforeId.ToString(), afterId.ToString(), before, after);
        }

        /// <summary>
        /// Used when the values are numbers as well as the ids, so all four are stored as their
        /// decimal text.
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, int beforeId, int afterId, int before, int after)
        {
            LogChange(audit, attribute, beforeId.ToString(), afterId.ToString(), before.ToString(), after.ToString());
        }

        /// <summary>
        /// Records a removal: the value shown before, nothing after.
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, int beforeId, int afterId, string before)
        {
            // The after value is stored as an empty string, not as null.
            LogChange(audit, attribute, beforeId.ToString(), afterId.ToString(), before, string.Empty);
        }

        /// <summary>
        /// Records a change of a value that has no id, such as a time entry's text.
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, string before, string after)
        {
            // Both id fields are stored as empty strings.
            LogChange(audit, attribute, string.Empty, string.Empty, before, after);
        }

        /// <summary>
        /// Every built-in attribute ends here: IsCustom is false and FieldChanged is the enum
        /// member's name. The caller's audit object is changed in place, so after the call it still
        /// holds this change's fields.
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attribute, string beforeId, string afterId, string before, string after)
        {
            audit.AttributeChanged = attribute;
            audit.FieldChanged = attribute.ToString();
            audit.IsCustom = false;
            audit.IdBefore = beforeId;
            audit.IdAfter = afterId;
            audit.ValueBefore = before;
            audit.ValueAfter = after;
            GeminiContext.IssueAudits.Create(audit);
        }

        /// <summary>
        /// Keeps the attribute enum but stores a free-text field name and marks the record as
        /// custom, which lets a custom field sit under a built-in attribute.
        /// </summary>
        public void LogChange(IssueAudit audit, Permissions.ItemAttributeVisibility attr, string attribute, string beforeId, string afterId, string before, string after)
        {
            audit.AttributeChanged = attr;
            audit.FieldChanged = attribute;
            audit.IsCustom = true;
            audit.IdBefore = beforeId;
            audit.IdAfter = afterId;
            audit.ValueBefore = before;
            audit.ValueAfter = after;
            GeminiContext.IssueAudits.Create(audit);
        }

        /// <summary>
        /// Has no enum member, so AttributeChanged is set to 0, and the record is identified only
        /// by the given field name.
        /// </summary>
        public void LogChange(IssueAudit audit, string attribute, string beforeId, string afterId, string before, string after)
        {
            audit.AttributeChanged = 0;
            audit.FieldChanged = attribute;
            audit.IsCustom = true;
            audit.IdBefore = beforeId;
            audit.IdAfter = afterId;
            audit.ValueBefore = before;
            audit.ValueAfter = after;
            GeminiContext.IssueAudits.Create(audit);
        }

        /// <summary>
        /// Builds the starting audit for callers that log changes outside GenerateAudit; the
        /// attribute and value fields are left for LogChange to fill.
        /// </summary>
        public IssueAudit GetIssueAuditObject(int issueId, int projectId)
        {
            return new IssueAudit()
            {
                IssueId = issueId,
                ProjectId = projectId,
                UserId = UserContext.User.Entity.Id,
                Fullname = UserContext.User.Fullname
            };
            
        }
        /// <summary>
        /// Needs UserContext.Issue to be set, because the issue and project ids are taken from it.
        /// </summary>
        public IssueAudit GetIssueAuditObject()
        {
            return new IssueAudit() { 
                IssueId = UserContext.Issue.Entity.Id, 
                ProjectId = UserContext.Issue.Entity.ProjectId, 
                UserId = UserContext.User.Entity.Id, 
                Fullname = UserContext.User.Fullname
            };
            
        }
    }
}
