/*
 * Carries values from an issue being moved into the issue held in UserContext.Issue, which already
 * belongs to the target project, for the screen fields the user may not edit.
 * MoveProjectCopyValues walks those fields, keeps only system fields and maps each field id to an
 * ItemAttributeVisibility case. Versions, resolution, type, priority, severity, status and
 * components are looked up in the old project or template and matched by name or label in the new
 * one. Dates, estimates, percent complete, points, visibility and attachments are copied as raw
 * values under each case's own conditions. The new issue is changed in place and the same object
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Api;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models.Admin;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Expects UserContext.Issue to hold the new issue with Project and Entity loaded, and
        /// oldIssue to carry Project, Entity and Resources. defaultValues is read only for
        /// StatusId, and overwriteType is consulted only by the Type case.
        /// </summary>
        public IssueDto MoveProjectCopyValues(List<ScreenFieldOptionsModel> screenFieldsWithoutEditPermission,ProjectDefaultValuesData defaultValues, bool overwriteType, IssueDto oldIssue)
        {
            // Each entry is handled on its own and writes its own properties of the new issue. A
            // duplicate entry simply runs its case a second time.
            foreach (var f in screenFieldsWithoutEditPermission)
            {
                var fieldsType = f.Field.Type;
                // Fields of any other type fall through the loop body, so nothing is copied for
                // them.
                if (fieldsType == ScreenField.FieldType.System)
                {
                    // An id that does not convert falls back to None, which has no case, so that
                    // field is skipped.
                    var attribute = f.Field.Id.ToEnum(ItemAttributeVisibility.None);
                    switch (attribute)
                    {
                        // These attributes are left exactly as the new issue already holds them.
                        case ItemAttributeVisibility.SoftwareProject:
                        case ItemAttributeVisibility.Description:
                        case ItemAttributeVisibility.Reporter:
                        case ItemAttributeVisibility.AssignedUser:
                        case ItemAttributeVisibility.AffectedUser:
                        case ItemAttributeVisibility.TargetVersion:
                            continue;
                        case ItemAttributeVisibility.FixedInVersion:
                            // Every case opens with this kind of guard: it passes when the list
                            // holds an entry whose id equals the attribute's name.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.FixedInVersion.ToString()))
                            {
                                continue;
                            }

                            //Check if field contains null value
                            if (oldIssue.Entity.FixedInVersionId == null)
                            {
                                continue;
                            }
                            // The fixed-in version is matched by name against the new project's
                            // versions. There is no template check here, so this also runs when
                            // both projects share a template.
                            var versions = _versionManager.GetProjectsVersions(UserContext.Issue.Project.Id, false, false);
                            var oldVersion = _versionManager.Get(oldIssue.Entity.FixedInVersionId.Value);
                            if (oldVersion == null)
                            {
                                continue;
                            }
                            // The comparison ignores case, so an old version named "Release 2"
                            // matches a new one named "release 2". When several names match, Find
                            // takes the first one in the list.
                            var newVersion = versions.Find(s => String.Compare(s.Entity.Name, oldVersion.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (newVersion == null)
                            {
                                continue;
                            }
                            // If no version with that name exists, the earlier continue leaves the
                            // new issue's FixedInVersionId untouched.
                            UserContext.Issue.Entity.FixedInVersionId = newVersion.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.Status:

                            // This case fills ResolutionId. A resolution id of zero or less on the
                            // old issue means there is nothing to carry over.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Status.ToString()) || oldIssue.Entity.ResolutionId <= 0)
                            {
                                continue;
                            }
                            // When both projects share a template, the ids already on the new
                            // issue stay valid, so no lookup is done.
                            if (UserContext.Issue.Project.TemplateId==oldIssue.Project.TemplateId)
                            {
                                continue;
                            }
                            // The old resolution is read by id, and the candidates come from the
                            // new project's template.
                            var oldResolution = _metaManager.ResolutionGet(oldIssue.Entity.ResolutionId);
                            var newIssueResolutions = _metaManager.ResolutionGetAll(UserContext.Issue.Project.TemplateId);
                            if (oldResolution == null || newIssueResolutions == null || newIssueResolutions.Count <= 0)
                            {
                                continue;
                            }

                            // Resolution, type, priority, severity and status are matched by label
                            // in the new template; an unmatched label keeps the new issue's
                            // current id (for status, the new project's default status).
                            var newResolution = newIssueResolutions.Find(s => String.Compare(s.Entity.Label, oldResolution.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (newResolution == null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.ResolutionId = newResolution.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.Type:

                            // Unlike its neighbours, this case has no same-template check. Instead
                            // it is skipped unless the caller passes overwriteType as true.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Type.ToString()) || oldIssue.Entity.TypeId <= 0|| !overwriteType)
                            {
                                continue;
                            }
                            var oldType = _metaManager.TypeGet(oldIssue.Entity.TypeId);
                            var newIssueTypes = _metaManager.TypeGetAll(UserContext.Issue.Project.TemplateId);
                            if (oldType == null || newIssueTypes == null || newIssueTypes.Count <= 0)
                            {
                                continue;
                            }

                            // The old type's label is matched case-insensitively, so a "Bug" type
                            // maps to the first "bug" type in the new template.
                            var newType = newIssueTypes.Find(s => String.Compare(s.Entity.Label, oldType.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (newType == null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.TypeId = newType.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.Priority:

                            // A priority id of zero or less on the old issue skips the lookup.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Priority.ToString()) || oldIssue.Entity.PriorityId <= 0)
                            {
                                continue;
                            }
                            if (UserContext.Issue.Project.TemplateId == oldIssue.Project.TemplateId)
                            {
                                continue;
                            }
                            // The old priority is read by id from its own template, and the
                            // candidates come from the new project's template.
                            var oldPriority = _metaManager.PriorityGet(oldIssue.Entity.PriorityId);
                            var newIssuePriorities = _metaManager.PriorityGetAll(UserContext.Issue.Project.TemplateId);
                            if (oldPriority == null || newIssuePriorities == null || newIssuePriorities.Count <= 0)
                            {
                                continue;
                            }

                            var newPriority = newIssuePriorities.Find(s => String.Compare(s.Entity.Label, oldPriority.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (newPriority == null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.PriorityId = newPriority.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.Severity:

                            // A severity id of zero or less on the old issue skips the lookup.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Severity.ToString()) || oldIssue.Entity.SeverityId <= 0)
                            {
                                continue;
                            }
                            if (UserContext.Issue.Project.TemplateId == oldIssue.Project.TemplateId)
                            {
                                continue;
                            }
                            var oldSeverity = _metaManager.SeverityGet(oldIssue.Entity.SeverityId);
                            var newIssueSeverity = _metaManager.SeverityGetAll(UserContext.Issue.Project.TemplateId);
                            if (oldSeverity == null || newIssueSeverity == null || newIssueSeverity.Count <= 0)
                            {
                                continue;
                            }

                            // The first severity whose label matches case-insensitively wins.
                            var newSeverity = newIssueSeverity.Find(s => String.Compare(s.Entity.Label, oldSeverity.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0);

                            if (newSeverity == null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.SeverityId = newSeverity.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.State:

                            // This case fills StatusId and is skipped when the old status id is
                            // zero or less.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.State.ToString()) || oldIssue.Entity.StatusId <= 0)
                            {
                                continue;
                            }
                            if (UserContext.Issue.Project.TemplateId == oldIssue.Project.TemplateId)
                            {
                                continue;
                            }
                            // StatusId is set to the new project's default status before the
                            // lookup, so if the old status, the new template's status list or a
                            // status with a matching label is missing, the new issue still holds
                            // a status of the new template.
                            UserContext.Issue.Entity.StatusId = defaultValues.StatusId;
                            var oldStatus = _metaManager.StatusGet(oldIssue.Entity.StatusId);
                            var newIssueStatus = _metaManager.StatusGetAll(UserContext.Issue.Project.TemplateId);
                            if (oldStatus == null || newIssueStatus == null || newIssueStatus.Count <= 0)
                            {
                                continue;
                            }

                            var newStatus = newIssueStatus.Find(s => String.Compare(s.Entity.Label, oldStatus.Entity.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
                            if (newStatus == null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.StatusId = newStatus.Entity.Id;
                            continue;
                        case ItemAttributeVisibility.Security:

                            // Visibility is copied as a raw value with no lookup. It is copied
                            // only when it is above zero and the templates differ.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Security.ToString()) || oldIssue.Entity.Visibility <= 0)
                            {
                                continue;
                            }

                            if (UserContext.Issue.Project.TemplateId == oldIssue.Project.TemplateId)
                            {
                                continue;
                            }

                            UserContext.Issue.Entity.Visibility = oldIssue.Entity.Visibility;
                            continue;
                        case ItemAttributeVisibility.Component:
                            // HasValue guards against an old issue with no component selection, so
                            // the clear below is not reached in that case.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Component.ToString()) || !oldIssue.Entity.Components.HasValue())
                            {
                                continue;
                            }
                            // Component lists for both projects are fetched through a
                            // ComponentManager built from this manager.
                            var componentManager = new ComponentManager(this);
                            var oldComponents = componentManager.GetProjectsComponents(oldIssue.Project.Id, false);
                            var newComponents = componentManager.GetProjectsComponents(UserContext.Issue.Project.Id, false);
                            // Only components that appear both in the old selection and in the old
                            // project's list take part. Selected ids missing from that list are
                            // dropped.
                            var previousSelectedComponents = oldIssue.Entity.GetComponents();
                            var oldCompnentList = oldComponents.FindAll(s => previousSelectedComponents.Contains(s.Entity.Id));
                            var newComponentList = new List<int>();

                            foreach (var oldComponent in oldCompnentList)
                            {
                                // Example: the old selection holds ids 3 "UI" and 7 "API", and the
                                // new project has only "ui" with id 12. The loop yields [12], and
                                // "API" is dropped.
                                var newComponent = newComponents.Find(s => String.Compare(s.Entity.Name, oldComponent.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                                if (newComponent!=null)
                                {
                                    newComponentList.Add(newComponent.Entity.Id);
                                }
                            }
                            // The clear runs before the empty check, so when no name matches, the
                            // new issue ends up with no components at all.
                            UserContext.Issue.Entity.ClearComponents();
                            if (newComponentList.Count<=0)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.AddComponents(newComponentList);
                            continue;
                        case ItemAttributeVisibility.Attachments:
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Attachments.ToString()) || oldIssue.Resources.Count<=0)
                            {
                                continue;
                            }
                            // Attachments are added by their existing resource ids without
                            // remapping, on top of whatever the new issue already holds.
                            UserContext.Issue.Entity.AddResources(oldIssue.Resources.Select(s => s.Entity.Id).ToList());
                            continue;
                        case ItemAttributeVisibility.AffectedVersion:
                            // The affected-version case follows the same pattern as components,
                            // using version names instead of component names.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.AffectedVersion.ToString()) || !oldIssue.Entity.AffectedVersions.HasValue())
                            {
                                continue;
                            }
                            var oldAffectedVersions = _versionManager.GetProjectsVersions(oldIssue.Project.Id, false, false);
                            var newAffectedVersions = _versionManager.GetProjectsVersions(UserContext.Issue.Project.Id, false, false);
                            // Selected version ids that are not in the old project's version list
                            // are ignored.
                            var previousSelectedVersions = oldIssue.Entity.GetAffectedVersions();
                            var oldCompnentVersions = oldAffectedVersions.FindAll(s => previousSelectedVersions.Contains(s.Entity.Id));
                            var newCVersionList = new List<int>();
                            foreach (var oldAffectedVersion in oldCompnentVersions)
                            {
                                var newAffectedVersion = newAffectedVersions.Find(s => String.Compare(s.Entity.Name, oldAffectedVersion.Entity.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                                if (newAffectedVersion != null)
                                {
                                    newCVersionList.Add(newAffectedVersion.Entity.Id);
                                }
                            }
                            // As with components, the clear runs first, so an old issue whose
                            // versions have no namesakes in the new project leaves the new issue
                            // without affected versions.
                            UserContext.Issue.Entity.ClearAffectedVersions();
                            if (newCVersionList.Count <= 0)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.AddAffectedVersions(newCVersionList);
                            continue;
                        case ItemAttributeVisibility.StartDate:
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.StartDate.ToString()))
                            {
                                continue;
                            }
                            //Check if field contains null value
                            if (oldIssue.Entity.StartDate==null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.StartDate = oldIssue.Entity.StartDate;
                            continue;
                        case ItemAttributeVisibility.DueDate:
                            
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.DueDate.ToString()))
                            {
                                continue;
                            }

                            //Check if field contains null value
                            if (oldIssue.Entity.DueDate==null)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.DueDate = oldIssue.Entity.DueDate;

                            continue;
                        case ItemAttributeVisibility.EstimatedTime:

                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.EstimatedTime.ToString()))
                            {
                                continue;
                            }

                            // Hours and minutes are checked separately. With an estimate of 0 h 30
                            // min, only the minutes are copied and the new issue keeps its own
                            // hours.
                            if (oldIssue.Entity.EstimatedHours > 0)
                            {
                                UserContext.Issue.Entity.EstimatedHours = oldIssue.Entity.EstimatedHours;
                            }
                            if (oldIssue.Entity.EstimatedMinutes > 0)
                            {
                                UserContext.Issue.Entity.EstimatedMinutes = oldIssue.Entity.EstimatedMinutes;
                            }
                           continue;

                        case ItemAttributeVisibility.PercentComplete:
                            // A percent complete of zero or less is not copied, so the new issue
                            // keeps its own value.
                            if (!screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.PercentComplete.ToString()) || oldIssue.Entity.PercentComplete <= 0)
                            {
                                continue;
                            }
                            UserContext.Issue.Entity.PercentComplete = oldIssue.Entity.PercentComplete;
                            continue;
                        case ItemAttributeVisibility.Points:
                            
                            // The guard is written the other way round here, but it has the same
                            // effect: copy only when the field is listed and Points is above zero.
                            if (screenFieldsWithoutEditPermission.Any(s => s.Field.Id == ItemAttributeVisibility.Points.ToString()) && oldIssue.Entity.Points>0)
                            {
                                UserContext.Issue.Entity.Points = oldIssue.Entity.Points;
                            }
                            continue;
                       }
                }

               
            }

            // This returns the same instance that the loop modified, not a copy.
            return UserContext.Issue;
        }
    }
}
