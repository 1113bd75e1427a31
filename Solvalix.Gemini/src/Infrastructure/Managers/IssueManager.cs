/*
 * Creates, updates and deletes issues. Each change passes through the event dispatcher's
 * before-hooks and after-hooks, has its description text cleaned, gets closed and resolved dates
 * stamped on status and resolution changes, and is written to the audit log. The DTO overload of
 * Update runs the DTO hooks itself, then hands the entity to the entity-level Update with raiseDto
 * false, so that core does the saving. That core removes the issue's entry from the _issues
 * dictionary at several points, so the instance does not keep a converted copy from before the
 * save. Delete rewrites the hierarchy keys of descendants, detaches enquiries, and then removes
 * the issue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using static Solvalix.Gemini.Commons.Entity.CustomField;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Dto;
using Newtonsoft.Json;
using Solvalix.Gemini.Models.Admin;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Foundation.Commons;
using static Solvalix.Gemini.Commons.Entity.Security.Organization;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility.Events;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        IssueAuditManager _issueAuditManager = null;
        ProjectManager _projectManager = null;
        MetaManager _metaManager = null;
        VersionManager _versionManager = null;
        ProjectGroupManager _projectGroupManager = null;
        UserManager _userManager = null;
        ItemFilterManager _filterManager = null;
        /// <summary>
        /// Converted issues keyed by issue id; the entity Update removes the entry for the issue it
        /// changes, both before and after saving.
        /// </summary>
        Dictionary<int, IssueDto> _issues = null;
        CustomFieldManager _customFieldManager = null;
        NavigationCardsManager _cardManager = null;
        OrganizationManager _organizationManager;
        bool _hasTypeDefaults = false;

        public IssueManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
            _hasTypeDefaults = false;
        }

        /// <summary>
        /// Builds every helper manager once per instance. Most receive this manager, while
        /// ProjectManager and MetaManager get the cache and the two contexts directly.
        /// </summary>
        public IssueManager(Gemini.Contracts.Caching.ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
            _issueAuditManager = new IssueAuditManager(this);
            _projectManager = new ProjectManager(Cache, UserContext, GeminiContext);
            _metaManager = new MetaManager(Cache, UserContext, GeminiContext);
            _versionManager = new VersionManager(this);
            _userManager = new UserManager(this);
            _filterManager = new ItemFilterManager(this);
            _customFieldManager = new CustomFieldManager(this);
            _issues = new Dictionary<int, IssueDto>();
            _projectGroupManager = new ProjectGroupManager(this);
            _organizationManager = new OrganizationManager(this);
            _cardManager = new NavigationCardsManager(this);
            _hasTypeDefaults = false;
        }

        /// <summary>
        /// With raiseDto true, the entity-level and DTO-level before-hooks both run and custom
        /// field defaults are applied before saving. With false, only the entity-level after-hook
        /// fires and the DTO is built from the saved entity.
        /// </summary>
        public IssueDto Create(Issue entity, bool raiseDto = true)
        {
            entity = SetDefaultValues(entity);
            entity = ReplaceExpletives(entity);

            // Script tags are removed before the remaining HTML is cleaned, so the cleaner never
            // sees them.
            entity.Description = TextHelper.RemoveScriptTags(entity.Description);
            entity.Description = TextHelper.CleanHtml(entity.Description);

            // The creator is always the current user, whatever value the caller set.
            entity.Creator = UserContext.User.Entity.Id;

            // An issue created directly in a status from the closed list gets its closed date now;
            // the same applies to the resolved date with a final resolution.
            if (_metaManager.StatusGetClosed().Contains(entity.StatusId))
            {
                entity.ClosedDate = DateTime.UtcNow;
            }

            if (_metaManager.ResolutionGetFinal().Contains(entity.ResolutionId))
            {
                entity.ResolvedDate = DateTime.UtcNow;
            }

            IssueDto issueDto = null;

            if (raiseDto)
            {
                // The handler may return a different entity, and the rest of the method works on
                // that returned entity.
                entity = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, entity, entity);

                issueDto = Convert(new Issue(entity));

                var defaults = GetDefaults(entity);

                var fields = _customFieldManager.GetProjectCustomFields(issueDto.Project, CustomField.UsedInType.Issues);

                // Each DTO custom field is matched to its project definition by custom field id. A
                // value returned by SetDefaultCustomFields replaces that slot. Fields with no
                // matching definition, or with a null result, keep their value.
                for (int i = 0; i < issueDto.CustomFields.Count; i++)
                {
                    var customField = issueDto.CustomFields[i];

                    var field = fields.Find(c => c.Entity.Id == customField.Entity.CustomFieldId);

                    if (field != null)
                    {
                        var newValue = _customFieldManager.SetDefaultCustomFields(defaults, issueDto.Entity, field.Entity);

                        if (newValue != null)
                        {
                            issueDto.CustomFields[i] = new CustomFieldDataDto(newValue);
                        }
                    }
                }

                // The DTO hook sees the defaulted custom fields, and its entity becomes the one
                // that is saved, so the handler's edits to the DTO's entity take effect.
                issueDto = GeminiEventDispatcher.Instance.BeforeIssueCreatedDispatcher(UserContext, issueDto);

                entity = issueDto.Entity;

                if (entity.ClosedDate != null)
                {
                    entity.ClosedDate = entity.ClosedDate.ToUtc(UserContext.User.TimeZone);
                }

                if (entity.ResolvedDate != null)
                {
                    entity.ResolvedDate = entity.ResolvedDate.ToUtc(UserContext.User.TimeZone);
                }
            }

            // Runs after the hooks, so an organization set by a handler is also checked against
            // the reporter.
            ValidateItemOrganization(entity);

            // Captured before saving because the variable is replaced by the stored entity. The
            // attachments are then tied to the new id and project.
            var attachments = entity.Attachments;

            entity = GeminiContext.Issues.Create(entity);

            foreach (var a in attachments)
            {
                a.IssueId = entity.Id;
                a.ProjectId = entity.ProjectId;
                IssueAttachmentCreate(a);
            }

            GeminiEventDispatcher.Instance.AfterIssueCreatedDispatcher(UserContext, entity, entity);

            if (!raiseDto)
            {
                issueDto = Convert(entity);
            }
            else
            {
                // Custom field rows can only be written here, because they need the issue id that
                // exists only after creation.
                foreach (var field in issueDto.CustomFields)
                {
                    field.Entity.IssueId = issueDto.Id;
                    field.Entity.ProjectId = issueDto.Project.Id;
                    _customFieldManager.Update(field.Entity);
                }

                GeminiEventDispatcher.Instance.AfterIssueCreatedDispatcher(UserContext, issueDto);
            }

            //Audit
            {
                // Logs a created entry. An SLA entry is added only when the SLA id is non-zero (a
                // null id counts as zero), and a hierarchy entry is added when a parent is set.
                var audit = _issueAuditManager.GetIssueAuditObject();
                audit.IssueId = issueDto.Entity.Id;
                audit.ProjectId = issueDto.Entity.ProjectId;
                _issueAuditManager.LogChange(audit, ItemAttributeVisibility.Created, 0, issueDto.Entity.Creator, string.Empty, UserContext.User.Fullname);

                if (issueDto.Entity.SLAId.GetValueOrDefault() != 0)
                {
                    _issueAuditManager.LogChange(audit, ItemAttributeVisibility.SLA, null, issueDto.Entity.SLAId, string.Empty, issueDto.SLA == null ? string.Empty : issueDto.SLA.Name);
                }

                if (issueDto.Entity.ParentIssueId.HasValue)
                {
                    var hierarchyIssue = Get(issueDto.Entity.ParentIssueId.Value, true);
                    LogAddedHierarchyAudit(hierarchyIssue.Entity, issueDto.Entity);
                }
            }

            // The created-experience flag is added once, and the user record is saved only on that
            // first time.
            if (!UserContext.User.Entity.HasExperienced(User.UserExperience.Created))
            {
                UserContext.User.Entity.AddExperience(User.UserExperience.Created);
                _userManager.Update(UserContext.User.Entity);
            }

            return issueDto;
        }

        /// <summary>
        /// Checks the organization against the current user's permissions when the creator is the
        /// reporter, otherwise against a copy for the reporter. A null or foreign organization is
        /// replaced by the reporter's default when its id is above zero. For example, a null
        /// organization with a default id of 0 stays null.
        /// </summary>
        private void ValidateItemOrganization(Issue entity)
        {
            var reportedByUser = _userManager.Get(entity.ReportedBy);
            var permissions = entity.Creator == entity.ReportedBy ? UserContext.PermissionsManager : UserContext.PermissionsManager.Copy(reportedByUser);

            if (entity.OrganizationId == null)
            {
                if (reportedByUser.DefaultOrganization.Id > 0)
                {
                    entity.OrganizationId = reportedByUser.DefaultOrganization.Id;
                }
            }
            else if (!permissions.IsInOrganization(entity.OrganizationId.Value))
            {
                if (reportedByUser.DefaultOrganization.Id > 0) entity.OrganizationId = reportedByUser.DefaultOrganization.Id;
            }
            
        }

        /// <summary>
        /// The original is loaded first so both before-hooks and the custom field audit compare
        /// against the stored state. The core update is then called with raiseDto false so it does
        /// not run the DTO-level hooks a second time.
        /// </summary>
        public IssueDto Update(IssueDto issueDto)
        {
            var original = GeminiContext.Issues.Get(issueDto.Id);
            var previousDto = Convert(original);

            issueDto.Entity = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, issueDto.Entity, original);
            issueDto = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, issueDto, previousDto);

            Update(issueDto.Entity, false);

            foreach (var field in issueDto.CustomFields)
            {
                _customFieldManager.Update(field.Entity);
                // Each custom field is audited against the value in the pre-update DTO.
                AddCustomFieldAudit(field, previousDto.CustomFields);
            }
            
            // The cache entry is dropped so the Get below reads the stored issue, including the
            // custom field changes just written.
            RemoveFromCache(issueDto.Id);

            issueDto = Get(issueDto.Id);

            // The after-hook receives a new IssueDto built from the reloaded result, which is the
            // value returned to the caller.
            GeminiEventDispatcher.Instance.AfterIssueUpdatedDispatcher(UserContext, new IssueDto(issueDto), previousDto);

            return issueDto;
        }

        public IssueDto Update(Issue entity, bool raiseDto = true)
        {
            return Update(entity, null, raiseDto);
        }

        public IssueDto Update(Issue entity, IssueDto previousDto, bool raiseDto = true)
        {
            // A supplied previous DTO serves as the original. Otherwise the stored issue is loaded
            // and converted, and the diffs, hooks and audit all compare against it.
            var original = previousDto != null ? previousDto.Entity : GeminiContext.Issues.Get(entity.Id);

            if (previousDto == null)
            {
                previousDto = Convert(original);
            }

            bool isNowClosed = false;
            DateTime? closedDateStamp = null, resolvedDateStamp = null;

            // Moving from a non-closed status to a closed one stamps the closed date and marks the
            // issue as newly closed. For example, going from Open to a closed status stamps the
            // date. Moving between two closed statuses keeps whatever date the entity carries, and
            // moving to a non-closed status clears it.
            if (entity.StatusId != original.StatusId)
            {
                entity = GeminiEventDispatcher.Instance.BeforeIssueStatusChangeDispatcher(UserContext, entity, original);

                var closedStatuses = _metaManager.StatusGetClosed();

                if (closedStatuses.Contains(entity.StatusId) && !closedStatuses.Contains(original.StatusId))
                {
                    entity = GeminiEventDispatcher.Instance.BeforeIssueClosedDispatcher(UserContext, entity, original);
                    entity.ClosedDate = closedDateStamp = DateTime.UtcNow;
                    isNowClosed = true;
                }
                else if (!closedStatuses.Contains(entity.StatusId))
                {
                    entity.ClosedDate = null;
                }
            }

            // Same rule for resolutions: entering a final resolution stamps the resolved date, and
            // leaving the final set clears it.
            if (entity.ResolutionId != original.ResolutionId)
            {
                entity = GeminiEventDispatcher.Instance.BeforeIssueResolutionChangeDispatcher(UserContext, entity, original);

                var finalchecks = _metaManager.ResolutionGetFinal();

                if (finalchecks.Contains(entity.ResolutionId) && !finalchecks.Contains(original.ResolutionId))
                {
                    entity.ResolvedDate = resolvedDateStamp = DateTime.UtcNow;
                }
                else if (!finalchecks.Contains(entity.ResolutionId))
                {
                    entity.ResolvedDate = null;
                }
            }

            // The resource list is compared as a string, so any change in its text, including a
            // reorder, counts as a reassignment.
            if (entity.Resources != original.Resources)
            {
               entity = GeminiEventDispatcher.Instance.BeforeIssueAssignedDispatcher(UserContext, entity, original);
            }

            //If project changed, move issue
            if (entity.ProjectId != original.ProjectId)
            {
                // The move is done before the rest of the update is saved and before the general
                // update hook runs.
                GeminiContext.Issues.MoveIssue(entity.Id, entity.ProjectId);
            }

            if (raiseDto)
            {
                entity = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, entity, original);
            }

            // Dates stamped above are already UTC and are kept; other dates (the caller's, in the
            // user's zone, or ones the pre-update handler set) are brought to UTC here.
            if (entity.ClosedDate != closedDateStamp) entity.ClosedDate = entity.ClosedDate.ToUtc(UserContext.User.TimeZone);
            if (entity.ResolvedDate != resolvedDateStamp) entity.ResolvedDate = entity.ResolvedDate.ToUtc(UserContext.User.TimeZone);
            
            if (_issues.ContainsKey(entity.Id))
            {
                _issues.Remove(entity.Id);
            }

            if (raiseDto)
            {
                // The DTO hook gets a DTO built from the current entity, and the entity it returns
                // replaces this one. Any dates that entity carries are then brought to UTC from
                // the user's zone.
                entity = GeminiEventDispatcher.Instance.BeforeIssueUpdatedDispatcher(UserContext, Convert(new Issue(entity)), previousDto).Entity;

                if (entity.ClosedDate != null)
                {
                    entity.ClosedDate = entity.ClosedDate.ToUtc(UserContext.User.TimeZone);
                }

                if (entity.ResolvedDate != null)
                {
                    entity.ResolvedDate = entity.ResolvedDate.ToUtc(UserContext.User.TimeZone);
                }
            }

            entity = ReplaceExpletives(entity);

            entity.Description = TextHelper.RemoveScriptTags(entity.Description);
            entity.Description = TextHelper.CleanHtml(entity.Description);

            // Captured before saving. Afterwards only attachments flagged as new are created, so
            // existing ones are not added twice.
            var attachments = entity.Attachments;

            //Strip out any deleted watchers
            if (StringExtensions.HasValue(entity.Watchers))
            {
                foreach (var watcher in entity.GetWatchers())
                {
                    if (_userManager.Get(watcher) == null)
                    {
                        entity.RemoveWatcher(watcher);
                    }
                }
            }

            //Strip out any deleted components
            if (StringExtensions.HasValue(entity.Components))
            {
                // A ComponentManager is created only when the issue lists components.
                ComponentManager compManager = new ComponentManager(this);

                foreach (var component in entity.GetComponents())
                {
                    if (compManager.Get(component) == null)
                    {
                        entity.RemoveComponent(component);
                    }
                }
            }

            //Strip out any deleted resources
            if (StringExtensions.HasValue(entity.Resources))
            {
                foreach (var resource in entity.GetResources())
                {
                    if (_userManager.Get(resource) == null)
                    {
                        entity.RemoveResource(resource);
                    }
                }
            }

            //Strip out any deleted affected versions
            if (StringExtensions.HasValue(entity.AffectedVersions))
            {
                foreach (var affectedVersion in entity.GetAffectedVersions())
                {
                    if (_versionManager.Get(affectedVersion) == null)
                    {
                        entity.RemoveAffectedVersion(affectedVersion);
                    }
                }
            }

            entity = GeminiContext.Issues.Update(entity);

            foreach (var a in attachments.FindAll(a => a.IsNew))
            {
                a.IssueId = entity.Id;
                a.ProjectId = entity.ProjectId;
                IssueAttachmentCreate(a, false, true);
            }

            // The after-hooks run once the update is stored, and each compares against the
            // original. The closed hook fires only on the transition into a closed status.
            if (entity.StatusId != original.StatusId)
            {
                GeminiEventDispatcher.Instance.AfterIssueStatusChangeDispatcher(UserContext, entity, original);
            }

            if (isNowClosed)
            {
                GeminiEventDispatcher.Instance.AfterIssueClosedDispatcher(UserContext, entity, original);
            }

            if (entity.ResolutionId != original.ResolutionId)
            {
                GeminiEventDispatcher.Instance.AfterIssueResolutionChangeDispatcher(UserContext, entity, original);
            }

            if (entity.Resources != original.Resources)
            {
                GeminiEventDispatcher.Instance.AfterIssueAssignedDispatcher(UserContext, entity, original);
            }

            GeminiEventDispatcher.Instance.AfterIssueUpdatedDispatcher(UserContext, entity, original);

            // Cleared again after the after-hooks and once more after the Get and Convert below,
            // so the instance ends with no cached copy of this issue.
            if (_issues.ContainsKey(entity.Id))
            {
                _issues.Remove(entity.Id);
            }

            //Audit
            {
                // The audit compares the pre-update DTO with the issue as read back after saving.
                var dto = Get(entity.Id);
                _issueAuditManager.GenerateAudit(previousDto, dto);

                // The returned DTO is built from the saved entity, not from the DTO used for the
                // audit.
                var issueDto = Convert(entity);

                if (_issues.ContainsKey(entity.Id))
                {
                    _issues.Remove(entity.Id);
                }

                if (raiseDto)
                {
                    GeminiEventDispatcher.Instance.AfterIssueUpdatedDispatcher(UserContext, issueDto, previousDto);
                }

                return issueDto;
            }
        }

        public void Delete(int id)
        {
            var issue = GeminiContext.Issues.Get(id);

            // The hook's return value is ignored here, unlike in Create and Update.
            GeminiEventDispatcher.Instance.BeforeIssueDeletedDispatcher(UserContext, issue);

            // The id is wrapped in pipes so it matches a whole segment of a hierarchy key. For id
            // 42 the key is "|42|".
            string key = string.Format("|{0}|", id);

            // 1 get all hierarchy children
            var allIssues = GetHierarchy(issue);
            // 2 find any decendants of this issue
            var issues = allIssues.FindAll(i => i.Value.HierarchyKey.Contains(key));

            //Update the isParent flag of the preceding issue hierarchy if necessary
            if (issue.ParentIssueId > 0)
            {
                var parentIssue = Get(issue.ParentIssueId.Value);
                var otherChildren = GetHierarchy(parentIssue.Entity).FindAll(i => i.Value.HierarchyKey.Contains(parentIssue.Entity.Id.ToString()));

                //Only one child, the one being deleted so remove IsParent.
                if (otherChildren.Count == 1)
                {
                    parentIssue.Entity.IsParent = false;
                    Update(parentIssue.Entity);
                }
            }

            if (issues.Count > 0)
            {
                foreach (var i in issues)
                {
                    //If 2+ hierarchies fix the key and remove 1x |, else remove the full key
                    i.Value.Entity.HierarchyKey = i.Value.HierarchyKey.Occurence("|") > 2 ? i.Value.HierarchyKey.Replace(key, "|") : i.Value.HierarchyKey.Remove(i.Value.HierarchyKey.IndexOf(key), key.Length);

                    //Fix any child issues set to first child
                    if (i.Value.Entity.ParentIssueId == id)
                    {
                        // Direct children move to the deleted issue's own parent when it has one
                        // and is flagged as a parent; otherwise they get no parent.
                        i.Value.Entity.ParentIssueId = issue.ParentIssueId.HasValue && issue.IsParent ? issue.ParentIssueId : null;
                    }

                    Update(i.Value.Entity);
                }
            }

            // Enquiries are unlinked from the issue and its comment before the delete, so none
            // still point at the removed issue.
            var enquiries = GeminiContext.Enquiries.GetByIssueId(id);

            foreach (var e in enquiries)
            {
                e.IssueId = null;
                e.CommentId = null;
                GeminiContext.Enquiries.Update(e);
            }

            GeminiContext.Issues.Delete(id);

            GeminiEventDispatcher.Instance.AfterIssueDeletedDispatcher(UserContext, issue);
        }
    }
}
