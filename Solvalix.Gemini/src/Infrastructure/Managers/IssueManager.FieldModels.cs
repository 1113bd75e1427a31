/*
 * Turns one configured screen field and an issue into the view model a form uses to draw that
 * field's input, its current value and its choices. The single method switches on the field's core
 * attribute and builds a combo box, list box, numeric, text, date, HTML editor, attachment, repeat
 * or SLA model, pulling the choices from the project, version, meta, user and group managers.
 * Fields that are not core fields go to the custom field manager. Some branches depend on the item
 * action, so History, Add and edit screens can list different choices. The Type branch may also
 * change the issue's TypeId when it fixes up the type for a new issue.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Search;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Models.Admin;
using NHibernate;
using NHibernate.Criterion;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using Solvalix.Gemini.Apps;
using Solvalix.Gemini.Extensibility;
using User = Solvalix.Gemini.Commons.Entity.User;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class IssueManager : BaseManager
    {
        /// <summary>
        /// Returns null for core attributes with no case below, and for Description during a
        /// non-inline History render, so callers must handle null. The projectId argument feeds the
        /// version, component and autocomplete lookups, while priority, severity, resolution, type
        /// and resources read the project from issue.Entity.ProjectId. includeProjectField is only
        /// passed on to the custom field path, and isProjectDefaults only turns off the per-type
        /// permission filter in the Type case.
        /// </summary>
        public BaseFieldModel GetField(ItemAction action, ScreenField field, int projectId, IssueDto issue, BaseController controller, bool includeProjectField = false, bool isInlineEdit = false, bool isProjectDefaults = false)
        {
            // Core fields are built here; every other field type skips the switch and reaches the
            // custom field manager at the end.
            if (field.Type == ScreenField.FieldType.Core)
            {
                // For core fields the screen field's Id holds the name of an
                // ItemAttributeVisibility member, and parsing it picks the case below.
                var fieldType = Enum<ItemAttributeVisibility>.Parse(field.Id);

                switch (fieldType)
                {
                    //special

                    case ItemAttributeVisibility.ProjectId:
                    // Both ProjectId and ProjectSelector produce the same model with the Id
                    // ProjectSelector, so the form posts either one under a single name.
                    case ItemAttributeVisibility.ProjectSelector:

                        var projectField = new ComboBoxFieldModel();
                        projectField.Id = ItemAttributeVisibility.ProjectSelector.ToString();
                        projectField.Required = field.Required;
                        projectField.Value = issue.Entity.ProjectId.ToString();
                        projectField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Project);

                        // The list holds only the projects the manager returns for this action,
                        // minus archived ones; the issue's own project id is still passed as the
                        // selection.
                        var projects = _projectManager.GetAll(action).FindAll(p => !p.Entity.Archived);

                        projectField.Values = _projectManager.ToListItem(projects, new List<int> { issue.Entity.ProjectId });
                        // The project selector gets "*" as its trigger value, while the Type field
                        // below builds an explicit list of ids.
                        projectField.TriggerValues = "*";

                        return projectField;

                    //ints

                    case ItemAttributeVisibility.EstimatedHours:
                        {
                            // Estimated time is split into two linked inputs, whole hours and a
                            // minutes part. For example 2 hours 30 minutes shows 2 in this field
                            // and 30 in the associated one.
                            var estimatedField = new NumericFieldModel();

                            estimatedField.Id = ItemAttributeVisibility.EstimatedHours.ToString();
                            estimatedField.NumericValue = issue.Entity.EstimatedHours;
                            estimatedField.Required = field.Required;
                            estimatedField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Estimated);
                            estimatedField.Classes = "input-size1";
                            estimatedField.MinValue = 0;
                            estimatedField.MaxValue = int.MaxValue;
                            estimatedField.Label = LocalizationHelper.GetResource(UserContext, ResourceKeys.Hours, Foundation.Commons.Enums.Resourcing.Lower);

                            estimatedField.Associated = new NumericFieldModel();
                            // Adding the char 'm' to the string Id gives the minutes input the Id
                            // "EstimatedHoursm", so both inputs post under separate keys.
                            estimatedField.Associated.Id = estimatedField.Id + 'm';
                            estimatedField.Associated.NumericValue = issue.Entity.EstimatedMinutes;
                            estimatedField.Associated.Required = field.Required;
                            estimatedField.Associated.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Estimated);
                            estimatedField.Associated.MinValue = 0;
                            // Minutes are held to 0–59 because whole hours go in the main field;
                            // hours may range up to int.MaxValue.
                            estimatedField.Associated.MaxValue = 59;
                            estimatedField.Associated.Classes = "input-size1";
                            estimatedField.Associated.Label = LocalizationHelper.GetResource(UserContext, ResourceKeys.Minutes, Foundation.Commons.Enums.Resourcing.Lower);

                            return estimatedField;
                        }
                    case ItemAttributeVisibility.SLA:
                        {
                            var slaField = new SLAFieldModel();

                            slaField.Id = fieldType.ToString();
                            slaField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.SLA);
                            // An issue without an SLA has a null SLAId, which becomes 0 here, so
                            // the value is "0" and 0 is passed as the selection.
                            slaField.Value = issue.Entity.SLAId.GetValueOrDefault().ToString();

                            var manager = new SLAManager(this);

                            // Every SLA returned by GetAll is offered, with no filter by project.
                            slaField.Values = manager.ToListItem(manager.GetAll().Select(s => s.Entity).ToList<SLAData>(), new List<int> { issue.Entity.SLAId.GetValueOrDefault() }, true);

                            return slaField;
                        }
                    case ItemAttributeVisibility.Repeat:
                        {
                            var repeatField = new RepeatFieldModel();

                            // RepeatParser reads the issue's stored Repeated value, and its
                            // interval, unit, day, maximum and weekday settings are copied onto
                            // the field one by one.
                            var repeat = new RepeatParser(issue.Entity.Repeated);

                            repeatField.Id = fieldType.ToString();
                            repeatField.Interval = repeat.Interval;
                            repeatField.Required = field.Required;
                            repeatField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Repeat);

                            // The sub-inputs get Ids derived from this field's Id
                            // ("Repeat_IntervalType", "Repeat_OnDays"), so they post as separate
                            // values.
                            repeatField.IntervalType.Id = repeatField.Id + "_IntervalType";

                            // The unit defaults to "days" and is replaced only when the parser
                            // reports monthly or weekly; monthly is checked first and wins if both
                            // are set.
                            var day = "days";

                            if (repeat.Monthly)
                            {
                                day = "months";
                            }
                            else if (repeat.Weekly)
                            {
                                day = "weeks";
                            }

                            repeatField.IntervalType.Value = day;

                            // The parser uses -1 for "no specific day", which is shown as 0 in the
                            // numeric input.
                            repeatField.RepeatOnNumber = repeat.On == -1 ? 0 : repeat.On;

                            repeatField.RepeatDays.Id = repeatField.Id + "_OnDays";

                            // A day is selected only when one is set and the unit is weeks; for
                            // monthly repeats the day only appears through RepeatOnNumber.
                            if (repeat.On != -1)
                            {
                                if (day.Equals("weeks", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The list is indexed at On + 1, so On = 2 selects the entry
                                    // at position 3 of RepeatDays.Values.
                                    repeatField.RepeatDays.Value = repeatField.RepeatDays.Values[repeat.On + 1].ItemId;
                                }
                            }

                            repeatField.Maximum = repeat.MaximumRepeats;

                            repeatField.WeekdaysOnly = repeat.OnlyWeekdays;

                            return repeatField;
                        }
                    // Percent complete is limited to 0–100 and shows a literal "%" label, with no
                    // localization.
                    case ItemAttributeVisibility.PercentComplete:
                        return new NumericFieldModel
                        {
                            Id = fieldType.ToString(),
                            NumericValue = issue.Entity.PercentComplete,
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.PercentComplete),
                            MinValue = 0,
                            MaxValue = 100,
                            Label = "%"
                        };
                    // Points accept any value from 0 to int.MaxValue and have no unit label.
                    case ItemAttributeVisibility.Points:
                        return new NumericFieldModel { Id = fieldType.ToString(), NumericValue = issue.Entity.Points, Required = field.Required, Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Points), MinValue = 0, MaxValue = int.MaxValue };

                    //list boxes

                    case ItemAttributeVisibility.AffectedVersions:
                        // The stored list of version ids is split twice: once for SelectValues and
                        // once as the selection passed to ToListItem.
                        return new ListBoxFieldModel
                        {
                            Id = fieldType.ToString(),
                            Multiselect = true,
                            Required = field.Required,
                            SelectValues = issue.Entity.AffectedVersions.SplitEntries("0"),
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.AffectedVersions),
                            Values = _versionManager.ToListItem(_versionManager.GetProjectsVersions(projectId, false, false), issue.Entity.AffectedVersions.SplitEntries(0))
                        };

                    // Multiselect is on only when the project's component assignment mode is
                    // Multiple. Smart mode is passed to GetProjectsComponents as a bool and
                    // changes which components come back.
                    case ItemAttributeVisibility.Components:
                        return new ListBoxFieldModel
                        {
                            Id = fieldType.ToString(),
                            Multiselect = _projectManager.Get(issue.Entity.ProjectId).Entity.ComponentAssignmentMode == AssignmentMode.Multiple,
                            Required = field.Required,
                            SelectValues = issue.Entity.Components.SplitEntries("0"),
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Components),
                            Values = new ComponentManager(this).ToListItem(new ComponentManager(this).GetProjectsComponents(projectId, issue.Project.ComponentAssignmentMode == AssignmentMode.Smart), issue.Entity.Components.SplitEntries(0), false)
                        };
                    // Resources follow the same pattern as Components: multiselect only in
                    // Multiple mode, with Smart mode passed to GetProjectResources; the title
                    // comes from the attribute itself, not a resource key.
                    case ItemAttributeVisibility.Resources:
                        return new ListBoxFieldModel
                        {
                            Id = fieldType.ToString(),
                            Multiselect = _projectManager.Get(issue.Entity.ProjectId).Entity.ResourceAssignmentMode == AssignmentMode.Multiple,
                            Required = field.Required,
                            SelectValues = issue.Entity.Resources.SplitEntries("0"),
                            Title = LocalizationHelper.FromAttributeToResource(UserContext, ItemAttributeVisibility.Resources),
                            Values = _userManager.ToListItem(_userManager.GetProjectResources(issue.Entity.ProjectId, issue.Project.ResourceAssignmentMode == AssignmentMode.Smart), issue.Entity.Resources.SplitEntries(0))
                        };

                    //comboboxes

                    case ItemAttributeVisibility.FixedInVersion:
                        {
                            // FixedInVersionId is nullable; the displayed Value is its ToString,
                            // and the selection list uses 0 when it has no value.
                            var fixedInVersionField = new ComboBoxFieldModel();
                            fixedInVersionField.Id = fieldType.ToString();
                            fixedInVersionField.Required = field.Required;
                            fixedInVersionField.Value = issue.Entity.FixedInVersionId.ToString();
                            fixedInVersionField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.FixedInVersion);

                            // History renders list every version, released or not, so an old value
                            // still matches an entry.
                            if (action == ItemAction.History)
                            {
                                fixedInVersionField.Values = _versionManager.ToListItem(_versionManager.GetProjectsVersions(projectId, true, false), new List<int> { !issue.Entity.FixedInVersionId.HasValue ? 0 : issue.Entity.FixedInVersionId.Value });
                            }
                            else
                            {
                                // Add and edit screens offer only unreleased versions for a fix
                                // target.
                                fixedInVersionField.Values = _versionManager.ToListItem(_versionManager.GetProjectsVersions(projectId, true, false).FindAll(v => !v.Entity.Released), new List<int> { !issue.Entity.FixedInVersionId.HasValue ? 0 : issue.Entity.FixedInVersionId.Value });
                            }
                            return fixedInVersionField;
                        }
                    case ItemAttributeVisibility.Visibility:
                        {
                            var visibilityField = new ComboBoxFieldModel();
                            visibilityField.Id = fieldType.ToString();
                            visibilityField.Required = field.Required;
                            visibilityField.Value = issue.Entity.Visibility.ToString();
                            visibilityField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Visibility);
                            // Visibility choices are the groups the current user may pick, taken
                            // from UserContext.User and not from the project.
                            visibilityField.Values = _projectGroupManager.ToListItem(GroupsHelper.GetUserSelectableGroups(UserContext.User), new List<int> { issue.Entity.Visibility });
                            return visibilityField;
                        }
                    case ItemAttributeVisibility.Priority:
                        {
                            var priorityField = new ComboBoxFieldModel();
                            priorityField.Id = fieldType.ToString();
                            priorityField.Required = field.Required;
                            priorityField.Value = issue.Entity.PriorityId.ToString();
                            priorityField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Priority);
                            // Priority, Severity and Resolution all take their choices from the
                            // template of the issue's project, looked up by
                            // issue.Entity.ProjectId.
                            priorityField.Values = _metaManager.ToListItem(_metaManager.PriorityGetAll(_projectManager.Get(issue.Entity.ProjectId).Entity.TemplateId), new List<int> { issue.Entity.PriorityId });

                            return priorityField;
                        }
                    case ItemAttributeVisibility.Severity:
                        {
                            var severityField = new ComboBoxFieldModel();
                            severityField.Id = fieldType.ToString();
                            severityField.Required = field.Required;
                            severityField.Value = issue.Entity.SeverityId.ToString();
                            severityField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Severity);
                            severityField.Values = _metaManager.ToListItem(_metaManager.SeverityGetAll(_projectManager.Get(issue.Entity.ProjectId).Entity.TemplateId), new List<int> { issue.Entity.SeverityId });

                            return severityField;
                        }
                    case ItemAttributeVisibility.Status:
                        {
                            var statusField = new ComboBoxFieldModel();
                            statusField.Id = fieldType.ToString();
                            statusField.Required = field.Required;
                            statusField.Value = issue.Entity.StatusId.ToString();
                            statusField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Status);
                            // A new issue may start in any status of the project's template.
                            if (action == ItemAction.Add)
                            {
                                statusField.Values = _metaManager.ToListItem(_metaManager.StatusGetAll(issue.Project.TemplateId), new List<int> { issue.Entity.StatusId });
                            }
                            else {
                                // On any other action, the choices come from the workflow for the
                                // issue's current type and status, so users see only the statuses
                                // that workflow allows.
                                statusField.Values = _metaManager.ToListItem(_metaManager.StatusGetWorkflow(_metaManager.TypeGet(issue.Entity.TypeId).Entity,
                                                                                                            _metaManager.StatusGet(issue.Entity.StatusId).Entity,
                                                                                                            issue.Entity), new List<int> { issue.Entity.StatusId });
                            }

                            return statusField;
                        }
                    case ItemAttributeVisibility.Resolution:
                        {
                            var resolutionField = new ComboBoxFieldModel();
                            resolutionField.Id = fieldType.ToString();
                            resolutionField.Required = field.Required;
                            resolutionField.Value = issue.Entity.ResolutionId.ToString();
                            resolutionField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Resolution);
                            resolutionField.Values = _metaManager.ToListItem(_metaManager.ResolutionGetAll(_projectManager.Get(issue.Entity.ProjectId).Entity.TemplateId), new List<int> { issue.Entity.ResolutionId });

                            return resolutionField;
                        }
                    case ItemAttributeVisibility.Type:
                        {
                            var typeField = new ComboBoxFieldModel();
                            typeField.Id = fieldType.ToString();
                            typeField.Required = field.Required;
                            typeField.Value = issue.Entity.TypeId.ToString();
                            typeField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Type);

                            // The type list is a fresh result from the meta manager; later steps
                            // remove from and insert into this list.
                            var types = _metaManager.TypeGetAll(_projectManager.Get(issue.Entity.ProjectId).Entity.TemplateId);

                            // Without the project-defaults flag, types the user may not use for
                            // this action in this project are removed.
                            if (!isProjectDefaults)
                                types.RemoveAll(t => !UserContext.PermissionsManager.CanDoItemTypeAction(action, t, issue.Entity.ProjectId));

                            // The issue's current type may be missing from the list, either
                            // because it was filtered out above or because it belongs to another
                            // template.
                            var type = types.Find(t => t.Entity.Id == issue.Entity.TypeId);

                            if (type == null)
                            {
                                // An existing issue keeps its type even if the user could not pick
                                // it now: it is fetched directly and put first in the list so the
                                // saved value still shows.
                                if (issue.Id != 0)
                                {
                                    type = _metaManager.TypeGet(issue.Entity.TypeId);

                                    types.Insert(0, type);
                                }
                                else
                                {
                                    // For a new issue whose type is not offered, the code looks
                                    // for a type in the list with the same label, compared without
                                    // regard to case.
                                    if (_metaManager.TypeGet(issue.Entity.TypeId) is IssueTypeDto typeDto)
                                    {
                                        type = types.Find(t => string.Compare(t.Entity.Label, typeDto.Entity.Label, true) == 0);

                                        if (type != null)
                                        {
                                            // On a label match the issue's TypeId is changed in
                                            // place. This changes the caller's IssueDto, and the
                                            // displayed value follows it.
                                            issue.Entity.TypeId = type.Entity.Id;
                                            typeField.Value = type.Entity.Id.ToString();
                                        }
                                    }
                                    if (type == null)
                                    {
                                        // With no label match, the first offered type is used only
                                        // as the reference for the trigger checks below; the
                                        // issue's TypeId and the field value stay unchanged.
                                        type = types[0];
                                    }
                                }
                            }
                            // Triggers lists the type ids whose selection makes the form react,
                            // using the resolved current type as the reference.
                            var triggers = new List<int>();

                            // If any project default value targets a specific type, every offered
                            // type becomes a trigger and the checks below are skipped.
                            if (_projectManager.Get(issue.Entity.ProjectId).DefaultValues.Find(d => d.TypeId.GetValueOrDefault() > 0) != null)
                            {
                                types.ForEach(t => { triggers.Add(t.Entity.Id); });
                            }
                            else {
                                foreach (var pType in types)
                                {
                                    // A type is a trigger if its screen (Create on Add, Edit
                                    // otherwise) is not the same as the current type's screen.
                                    if (!Screen.IsSame(action == ItemAction.Add ? pType.Entity.Screen.Create : pType.Entity.Screen.Edit, action == ItemAction.Add ? type.Entity.Screen.Create : type.Entity.Screen.Edit))
                                    {
                                        triggers.Add(pType.Entity.Id);
                                        continue;
                                    }
                                    else if (!pType.Entity.Workflow.AllowAll || !type.Entity.Workflow.AllowAll)
                                    {
                                        // When either type limits its workflow, differing status
                                        // lists also make it a trigger, because the status choices
                                        // would change.
                                        if (!ItemWorkflow.IsSame(pType.Entity.Workflow.Status, type.Entity.Workflow.Status))
                                        {
                                            triggers.Add(pType.Entity.Id);
                                            continue;
                                        }
                                    }

                                    // A type that passes the screen and workflow checks is still a
                                    // trigger when the project has default values stored for it.
                                    if (_projectManager.Get(issue.Project.Id).DefaultValues[pType.Entity.Id] != null)
                                    {
                                        triggers.Add(pType.Entity.Id);
                                    }
                                }
                            }

                            // Because of the leading pipe, every id in the string is preceded by
                            // "|", including the first.
                            typeField.TriggerValues = "|" + triggers.ToDelimited("|");

                            // The current TypeId is the selection, so an issue whose TypeId was
                            // changed above shows the matched type.
                            typeField.Values = _metaManager.ToListItem(types, new List<int> { issue.Entity.TypeId });
                            
                            return typeField;
                        }

                    //textfields

                    case ItemAttributeVisibility.Title:
                        // Titles are held to 255 characters in the form; the Source text box sets
                        // no maximum length.
                        return new TextBoxFieldModel
                        {
                            Id = fieldType.ToString(),
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Title),
                            Value = issue.Entity.Title,
                            MaxLength = 255
                        };
                    case ItemAttributeVisibility.OriginatorData:
                        return new TextBoxFieldModel
                        {
                            Id = fieldType.ToString(),
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Source),
                            Value = issue.Entity.OriginatorData
                        };

                    //htmleditor

                    case ItemAttributeVisibility.Description:
                        // On History the editor is omitted unless the field is edited inline, in
                        // which case the method returns null.
                        if (action == ItemAction.History && !isInlineEdit)
                        {
                            return null;
                        }
                        else
                        {
                            // The editor's title is the localized "Description" only when adding;
                            // on other actions it shows the issue's own title.
                            return new HtmlEditorFieldModel
                            {
                                Id = fieldType.ToString(),
                                Required = field.Required,
                                Title = action == ItemAction.Add ? LocalizationHelper.GetResource(UserContext, ResourceKeys.Description) : issue.Entity.Title,
                                Value = issue.Entity.Description
                            };
                        }

                    //dates

                    case ItemAttributeVisibility.DueDate:
                        // Both date fields use the current user's short date pattern, so the text
                        // and its parsing follow that user's culture.
                        return new DateFieldModel(UserContext.User.CultureInfo.DateTimeFormat.ShortDatePattern)
                        {
                            Id = fieldType.ToString(),
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.DueDate),
                            DateValue = issue.Entity.DueDate
                        };
                    case ItemAttributeVisibility.StartDate:
                        return new DateFieldModel(UserContext.User.CultureInfo.DateTimeFormat.ShortDatePattern)
                        {
                            Id = fieldType.ToString(),
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.StartDate),
                            DateValue = issue.Entity.StartDate
                        };

                    //attachments

                    case ItemAttributeVisibility.Attachments:
                        // Attachments carry no value from the issue; the model only allows
                        // multiple files.
                        return new AttachmentFieldModel
                        {
                            Id = fieldType.ToString(),
                            Required = field.Required,
                            Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.Attachments),
                            Multiple = true
                        };
                    case ItemAttributeVisibility.ReportedBy:
                        {
                            //user
                            var users = Cache.Users.GetAll();
                            // Users are read twice: the cached full list sets the input style and
                            // finds the reporter, and the active-user list (with the arguments
                            // true and 100) supplies the choices.
                            var userDtos = _userManager.GetActiveUsers(true, 100);

                            // With fewer than 100 cached users a plain combo box is used; with 100
                            // or more, an autocomplete combo box scoped to projectId.
                            var reportedByField = users.Count < 100 ? new ComboBoxFieldModel() : new AutoCompleteComboBoxFieldModel(projectId);
                            reportedByField.Id = fieldType.ToString();
                            reportedByField.Required = field.Required;

                            reportedByField.Title = LocalizationHelper.GetResource(UserContext, ResourceKeys.ReportedBy);
                            reportedByField.Value = issue.Entity.ReportedBy.ToString();

                            if (users.Count < 100)
                            {
                                // On a History render with the combo box, the saved reporter is
                                // added if the active list lacks them, so the old value still
                                // shows.
                                if (action == ItemAction.History)
                                {
                                    // If the reporter is not in the cache either, the cached user
                                    // with id -2 is added in their place when one exists.
                                    if (userDtos.Find(u => u.Entity.Id == issue.Entity.ReportedBy) == null)
                                    {
                                        //always make sure its there
                                        var reportedBy = users.Find(u => u.Id == issue.Entity.ReportedBy);

                                        if (reportedBy == null)
                                        {
                                            //or default
                                            reportedBy = users.Find(u => u.Id == -2);
                                        }
                                        if (reportedBy != null)
                                        {
                                            userDtos.Add(_userManager.Convert(reportedBy));
                                        }
                                    }
                                }
                                reportedByField.Values = _userManager.ToListItem(userDtos, new List<int> { issue.Entity.ReportedBy });
                            }
                            else //make sure its there
                            {
                                // With the autocomplete box the reporter is added on every action,
                                // not just History, and there is no fallback to user -2.
                                if (userDtos.Find(u => u.Entity.Id == issue.Entity.ReportedBy) == null)
                                {
                                    var reportedUser = users.Find(u => u.Id == issue.Entity.ReportedBy);

                                    if (reportedUser != null)
                                    {
                                        userDtos.Add(_userManager.Convert(reportedUser));
                                    }
                                }
                                reportedByField.Values = _userManager.ToListItem(userDtos, new List<int> { issue.Entity.ReportedBy });
                            }

                            // The global widget store is read with a fixed key for ADWidgetData
                            // settings.
                            var config = GeminiContext.GlobalConfigurationWidgetStore.Get<ADWidgetData>("A7B35450-6490-42FA-BC61-4DE9EEA65162");

                            // Each part of the chain is checked for null and the mappings must be
                            // non-empty before the field gets its extra script.
                            if (config != null && config.Value != null && config.Value.Mappings != null && config.Value.Mappings.Count > 0)
                            {
                                // Extra holds a script call that the form attaches to this input.
                                reportedByField.Extra = "gemini_add.showADData(this);";
                            }

                            return reportedByField;
                        }
                    // Core attributes with no case here produce no field model.
                    default:
                        return null;
                }
            }

            // Non-core fields are built by the custom field manager, which receives the defaults
            // from GetDefaults for this issue and the includeProjectField flag.
            return _customFieldManager.GetField(action, field, projectId, issue, GetDefaults(issue.Entity), includeProjectField);
        }
    }
}
