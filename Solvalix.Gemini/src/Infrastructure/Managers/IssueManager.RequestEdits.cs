/*
 * Reads an issue edit posted as an HTML form, along with any uploaded files, and applies each
 * value to the issue entity held by the given dto. It then returns Convert's result for that
 * entity. GetEdits first folds the form keys into key/value pairs. Keys starting with cf_ or
 * delete_cf_ go to the custom field manager, a few special keys (originator type, parent item,
 * estimated minutes, the repeat group) are handled inline, and every other key is matched to an
 * ItemAttributeVisibility name and set on the entity. With checkPermission set, each field is
 * first checked through GetField and PermissionsManager.CanSeeAttribute, and ids belonging to
 * another project or template are mapped by name or label onto the issue's project. Signals for
 * the caller come back through the extra list, and posted files are handled last.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Managers {
    public partial class IssueManager : BaseManager {
        /// <summary>
        /// Fills extra with what the caller must act on: a ("reload","reload") pair after a project
        /// change or a type change that switches screens, and a Title pair after a title edit.
        /// logAudit is only handed on to custom field saves. moveProject turns on cross-project
        /// mapping of versions and components even without checkPermission, and lets empty type "A"
        /// custom fields be saved. Edits are applied in form key order, so a pair can see values
        /// set by earlier pairs.
        /// </summary>
        public IssueDto GetEdits(ProjectTemplatePageType pageType, HttpRequestBase request, IssueDto dto, bool moveProject, out List<Pair<string, string>> extra, bool logAudit = false, bool checkPermission = false) {
            // UserContext.Issue is set before anything else because the custom field saves receive
            // UserContext.Issue, and the project refresh below reads and replaces its Project.
            UserContext.Issue = dto;
            // extra is assigned at the top, so the caller always receives a list, which stays
            // empty when nothing needs signalling.
            extra = new List<Pair<string, string>>();

            // issue is read back from UserContext.Issue, which was just set to dto. When both
            // point to the same entity, later reads of dto.Entity (ProjectId, TypeId, StatusId)
            // see values that this loop has already changed.
            var issue = UserContext.Issue.Entity;

            // Pairs are kept in form key order. That order matters: the ProjectId, Type and Status
            // cases change values that later version, component, custom field and workflow lookups
            // read.
            var fields = new List<Pair<string, string>>();

            foreach (string key in request.Form.Keys) {
                // string.Compare with ignoreCase true skips "id", "ID" and any other casing. The
                // id is not an editable field here.
                if (string.Compare(key, "id", true) != 0) {
                    // For a key posted more than once, the form indexer returns all of its values
                    // joined by commas. The catch-all branch below uses GetValues to join them
                    // with '|' instead.
                    string val = request.Form[key];
                    // Custom field values are kept raw here. The save at 110 also receives the
                    // separate values through GetValues, so it is not tied to the joined string.
                    if (key.StartsWith("cf_", System.StringComparison.InvariantCulture)) {
                        fields.Add(new Pair<string, string>(key, val));
                    }
                    else if (key.Contains("_widget_")) {
                        // Widget keys are collected so the second loop sees them, but that loop
                        // skips them.
                        fields.Add(new Pair<string, string>(key, val));
                    }
                    else if (key.Contains("-")) {
                        // A key like "Components-7" is one checkbox of a group. Everything before
                        // the first dash becomes the field key, so all boxes of one group merge
                        // into a single pair.
                        var fieldId = key.Substring(0, key.IndexOf('-'));

                        // Find returns the list's own pair object, so appending to pair.Value
                        // below updates the entry already stored in fields.
                        var pair = fields.Find(k => k.Key == fieldId);

                        // The group pair is created even when none of its boxes is checked. An
                        // all-unchecked group therefore arrives with an empty value; for
                        // components or resources, that empties the list.
                        if (pair == null) {
                            pair = new Pair<string, string>();
                            pair.Key = fieldId;
                            pair.Value = string.Empty;
                            fields.Add(pair);
                        }
                        // A box counts as checked when its value starts with "true" in any case,
                        // which also matches a joined "true,false". Example:
                        // "Components-5"="true,false" and "Components-9"="false" give
                        // ("Components", "|5").
                        if (val.StartsWith("true", System.StringComparison.OrdinalIgnoreCase)) {
                            pair.Value += '|' + key.Substring(key.IndexOf('-') + 1);
                        }
                    }
                    else {
                        // A list's choices (resources, components, affected versions) come one value each; the cases below read a '|' list
                        fields.Add(new Pair<string, string>(key, string.Join("|", request.Form.GetValues(key))));
                    }
                }
            }

            // The repeat settings arrive under several IntervalHidden_* keys. This flag lets the
            // first key that passes the permission check build the whole Repeated string once.
            bool processedIntervals = false;

            // Records custom field ids already handled. A cf_ key and a delete_cf_ key for the
            // same field, or repeated keys, lead to one save, and whichever comes first in form
            // order wins.
            Dictionary<int, bool> processed = new Dictionary<int, bool>();

            foreach (var pair in fields) {

                // A new ScreenField is made for each pair. Every branch sets its Type and Id
                // before it is passed to GetField and CanSeeAttribute.
                ScreenField field = new ScreenField();

                // Both the value key (cf_...) and the delete marker (delete_cf_...) of a custom
                // field go through this branch.
                if (pair.Key.StartsWith("cf_", System.StringComparison.InvariantCulture) || pair.Key.StartsWith("delete_cf_", System.StringComparison.InvariantCulture)) {
                    string customFieldId = string.Empty;

                    if (pair.Key.StartsWith("delete_cf_", System.StringComparison.InvariantCulture)) {
                        // Removing "delete_" turns the marker back into the cf_ key. Blanking the
                        // value means the type "A" branch or the plain save below treats the field
                        // as emptied.
                        customFieldId = pair.Key.Replace("delete_", "");
                        pair.Value = string.Empty; // remove all
                    }
                    else {
                        // Trailing commas are trimmed from the key itself, not from its value.
                        customFieldId = pair.Key.TrimEnd(',');
                    }

                    // The first entry of the details from the cf_ key is the numeric custom field
                    // id. It is used both for the manager lookup and as the key in processed.
                    int customFieldFullId = IssueFieldsHelper.GetCustomFieldDetails(customFieldId).SplitEntries()[0];

                    if (!processed.ContainsKey(customFieldFullId)) {

                        var cf = _customFieldManager.Get(customFieldFullId);

                        // The issue's own custom field entry is matched by the definition's name.
                        // If none matches, field keeps no type or id and test stays null.
                        var cfd = dto.CustomFields.Find(c => c.Name == cf.Entity.Name);

                        BaseFieldModel test = null;

                        if (cfd != null) {
                            field.Type = ScreenField.FieldType.Custom;
                            field.Id = cfd.Entity.CustomFieldId.ToString();
                            // GetField is asked for the Create view when the issue has no id yet
                            // and for the Edit view otherwise. A null result means the field is
                            // not on that screen.
                            test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());
                        }

                        // Without checkPermission the save goes ahead even when cfd was not found.
                        // With it, the field must be on the screen (test not null) and visible to
                        // the user.
                        if (!checkPermission || (test != null && UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {

                            // UserContext.Issue.Project is refreshed when its TemplateId is 0 or
                            // it no longer matches issue.ProjectId. An earlier ProjectId pair may
                            // have moved the issue, and the custom field saves must see the target
                            // project.
                            if (UserContext.Issue.Project.TemplateId == 0 || UserContext.Issue.Project.Id != issue.ProjectId) {
                                UserContext.Issue.Project = _projectManager.Get(issue.ProjectId).Entity;
                            }

                            // For a type "A" field, an empty value does not clear it on its own.
                            // Only a delete flag in the request (delete_cf_{id}, or delete_{key}
                            // while moving) clears it, through a null file. When moving without a
                            // flag, a null string save is made. Otherwise the stored value is left
                            // as it is.
                            if (cfd != null && cfd.Type == "A" && pair.Value.IsEmpty()) {

                                if (request[string.Format("delete_cf_{0}", cfd.Entity.CustomFieldId)].HasValue() || (moveProject && request[string.Format("delete_{0}", pair.Key)].HasValue())) {
                                    _customFieldManager.SaveEdit(UserContext.Issue, pair.Key, (HttpPostedFileBase)null, logAudit, moveProject);
                                }
                                else {
                                    if (moveProject) {
                                        _customFieldManager.SaveEdit(UserContext.Issue, pair.Key, (string)null, logAudit, null, moveProject);
                                    }
                                }
                            }
                            else {
                                // The save receives the joined value and also every raw value
                                // posted under the key. For a delete_cf_ pair, GetValues reads the
                                // delete key, while the value was blanked above.
                                _customFieldManager.SaveEdit(UserContext.Issue, pair.Key, pair.Value, logAudit, request.Form.GetValues(pair.Key), moveProject);
                            }
                        }

                        // The id is marked as processed even when the permission test failed, so a
                        // second key for the same field is neither retried nor saved.
                        processed.Add(customFieldFullId, true);
                    }
                }
                else {
                    // Widget pairs were gathered in the first loop but are not applied to the
                    // issue here.
                    if (pair.Key.Contains("_widget_")) {
                        continue;
                    }
                    else if (pair.Key == ItemAttributeVisibility.OriginatorData.ToString() + "_Type") {
                        issue.OriginatorType = pair.Value.ToEnum(IssueOriginatorType.User);
                        continue;
                    }
                    else if (pair.Key == "ParentItem") {
                        // The parent is applied without a GetField or CanSeeAttribute test.
                        issue.ParentIssueId = pair.Value.ToInt();


                        // ToInt yields an int, so after the assignment HasValue is always true.
                        // This check therefore turns a 0 into no parent, which is how a parent is
                        // removed.
                        if (issue.ParentIssueId.GetValueOrDefault() == 0 && issue.ParentIssueId.HasValue) {
                            issue.ParentIssueId = default(int?);
                        }

                        if (issue.ParentIssueId.HasValue) {

                            // The parent is loaded with Get(id, true) so that its closed state can
                            // be tested.
                            var parentIssue = Get(issue.ParentIssueId.Value, true);

                            // Parent is closed
                            if (parentIssue != null && parentIssue.IsClosed && !_metaManager.StatusGetClosed().Contains(issue.StatusId)) {
                                // The parent link is dropped when the parent is closed and this
                                // issue's status is not a closed status. Because StatusId may
                                // already be set by an earlier Status pair, a closed issue can
                                // keep a closed parent.
                                issue.ParentIssueId = default(int?);
                            }
                        }

                        continue;
                    }
                    else if (pair.Key == ItemAttributeVisibility.EstimatedHours.ToString() + "m") {

                        // The minutes part of the estimate is posted as "EstimatedHoursm", but it
                        // is tested against the EstimatedHours field. It can only be set where the
                        // hours can be set.
                        field.Type = ScreenField.FieldType.Core;
                        field.Id = ItemAttributeVisibility.EstimatedHours.ToString();

                        var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                        if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                            continue;
                        }


                        // Minutes
                        int valueNumber = -1;

                        // -1 marks an empty value or one that ToInt(-1) cannot use.
                        if (pair.Value.HasValue()) {
                            valueNumber = pair.Value.ToInt(-1);
                        }
                        // Only 0 to 60 inclusive is stored. "45" sets 45 minutes, while "75", ""
                        // or "-5" leave EstimatedMinutes unchanged.
                        if (valueNumber >= 0 && valueNumber <= 60) {
                            issue.EstimatedMinutes = valueNumber;
                        }

                        continue;

                    }

                    // Repeats - Interval
                    if (!processedIntervals && pair.Key.StartsWith(ItemAttributeVisibility.IntervalHidden.ToString(), System.StringComparison.InvariantCultureIgnoreCase)) {

                        // Permission is checked against IntervalHidden for the whole repeat group.
                        // Keys that start with it in any casing reach this block until one passes.
                        field.Type = ScreenField.FieldType.Core;
                        field.Id = ItemAttributeVisibility.IntervalHidden.ToString();

                        var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                        if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                            continue;
                        }

                        // The flag is set only after the permission test passes, so a refused key
                        // does not block a later one. That later key would meet the same test.
                        processedIntervals = true;

                        // The group's parts are read straight from request.Form rather than from
                        // the pairs. An interval of 0 clears Repeated; the other parts are then
                        // ignored.
                        var interval = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_Interval"].ToInt();

                        if (interval == 0) {
                            issue.Repeated = string.Empty;
                        }
                        else {

                            // The text is built as "every {interval} {type} ", with an optional
                            // "on ..." clause, then an optional parenthesised part.
                            var repeatedBuilder = new StringBuilder("every ");
                            repeatedBuilder.Append(interval);
                            repeatedBuilder.Append(' ');

                            var intervalType = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_IntervalType"];

                            repeatedBuilder.Append(intervalType);
                            repeatedBuilder.Append(' ');

                            var onDays = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_OnDays"];
                            var onNumber = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_OnNumber"].ToInt();

                            // The "on" clause is written only for weeks with days given, or for
                            // months with a positive day number. Other interval types ignore
                            // OnDays and OnNumber.
                            if (string.Compare(intervalType, "weeks", System.StringComparison.InvariantCultureIgnoreCase) == 0 && onDays.HasValue()) {
                                repeatedBuilder.Append("on ");
                                repeatedBuilder.Append(onDays);
                                repeatedBuilder.Append(' ');
                            }
                            else if (string.Compare(intervalType, "months", System.StringComparison.InvariantCultureIgnoreCase) == 0 && onNumber > 0) {
                                repeatedBuilder.Append("on ");
                                repeatedBuilder.Append(onNumber);
                                repeatedBuilder.Append(' ');
                            }

                            var weekdaysOnly = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_WeekdaysOnly"].ToBool();
                            var max = request.Form[ItemAttributeVisibility.IntervalHidden.ToString() + "_Maximum"].ToInt();

                            // The parentheses are opened only when weekdays-only is set or a
                            // maximum count above 0 is given.
                            if (weekdaysOnly || max > 0) {
                                repeatedBuilder.Append('(');

                                // "weekdays" is written only when the interval type is days. The
                                // comma form is used only when "max N" will follow.
                                if (string.Compare(intervalType, "days", System.StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    if (weekdaysOnly && max == 0) {
                                        repeatedBuilder.Append("weekdays");
                                    }
                                    else if (weekdaysOnly) {
                                        repeatedBuilder.Append("weekdays, ");
                                    }
                                }

                                if (max > 0) {
                                    repeatedBuilder.Append("max ");
                                    repeatedBuilder.Append(max);
                                }

                                repeatedBuilder.Append(')');
                            }
                            // Worked examples: interval 2, days, weekdays only, maximum 5 gives
                            // "every 2 days (weekdays, max 5)". Interval 3, months, on number 15,
                            // no flags gives "every 3 months on 15 ", with the trailing space.
                            issue.Repeated = repeatedBuilder.ToString();
                        }

                        // Every IntervalHidden key ends here, whether or not the Repeated string
                        // was built for it.
                        continue;
                    }

                    // The form posts a list field under the id GetField gives it (Type, Priority, Status, ...), and the
                    // permission test asks GetField for that same id.
                    var field2 = pair.Key.ToEnum(ItemAttributeVisibility.Id);
                    // ToEnum falls back to Id, and Id has no case in this switch. Keys that match
                    // no attribute name are therefore passed over without any effect.
                    switch (field2) {

                        // These repeat-group names match enum members. They are skipped because
                        // the IntervalHidden block reads the group straight from the form.
                        case ItemAttributeVisibility.IntervalHidden :
                        case ItemAttributeVisibility.IntervalNumber :
                        case ItemAttributeVisibility.IntervalType :
                        case ItemAttributeVisibility.MaxTimes :
                        case ItemAttributeVisibility.OnDays :
                        case ItemAttributeVisibility.OnNumber :
                        case ItemAttributeVisibility.StartAfterClose :
                        case ItemAttributeVisibility.StartAfterDate :
                        case ItemAttributeVisibility.StartAfterInterval :
                        case ItemAttributeVisibility.StartAfterLive :
                        case ItemAttributeVisibility.StartDateAfter :
                        case ItemAttributeVisibility.StartDateCustom :
                        case ItemAttributeVisibility.StartDateDays :
                        case ItemAttributeVisibility.StartDateType :
                        case ItemAttributeVisibility.WeekdaysOnly :
                            continue;

                        // The project selector GetField gives (ProjectId and ProjectSelector) posts as ProjectSelector.
                        case ItemAttributeVisibility.ProjectSelector:
                        case ItemAttributeVisibility.ProjectId: {

                                // Both the ProjectSelector and ProjectId keys are tested against
                                // the ProjectId field.
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.ProjectId.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // A value that ToInt cannot use falls back to the current
                                // UserContext.Project id, the default handed to ToInt.
                                var projectId = pair.Value.ToInt(UserContext.Project.Entity.Id);

                                // Later pairs see the new project: version, component, resolution
                                // and other lookups read dto.Entity.ProjectId, and custom field
                                // saves refresh UserContext.Issue.Project.
                                issue.ProjectId = projectId;

                                // A project change asks the caller to reload. If both
                                // ProjectSelector and ProjectId are posted, the reload pair is
                                // added twice.
                                extra.Add(new Pair<string, string>("reload", "reload"));

                                continue;
                            }

                        // Core
                        case ItemAttributeVisibility.ProjectIdReal: {
                                // ProjectIdReal is applied the same way as ProjectId, with its own
                                // permission field, and it also asks for a reload.
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.ProjectIdReal.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                var id = pair.Value.ToInt(UserContext.Project.Entity.Id);
                                issue.ProjectId = id;

                                extra.Add(new Pair<string, string>("reload", "reload"));

                                continue;
                            }

                        case ItemAttributeVisibility.Title: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Title.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // The title is stored as posted, including an empty string.
                                issue.Title = pair.Value;
                                // The title sent back in extra is read from
                                // UserContext.Issue.Entity, the object issue was taken from, so it
                                // is the title just assigned.
                                extra.Add(new Pair<string, string>(ItemAttributeVisibility.Title.ToString(), UserContext.Issue.Entity.Title));
                                continue;
                            }

                        case ItemAttributeVisibility.ReportedBy: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.ReportedBy.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // An empty value leaves the reporter unchanged.
                                if (!pair.Value.HasValue()) {
                                    continue;
                                }

                                // The posted id must belong to an existing user, otherwise the
                                // reporter is kept. The stored id comes from the loaded user.
                                var val = _userManager.Get(pair.Value.ToInt());

                                if (val == null) {
                                    continue;
                                }

                                issue.ReportedBy = val.Entity.Id;
                                continue;
                            }
                        case ItemAttributeVisibility.FixedInVersion:
                        case ItemAttributeVisibility.FixedInVersionId: {
                                field.Type = ScreenField.FieldType.Core;
                                // Both keys are tested against the FixedInVersion field.
                                field.Id = ItemAttributeVisibility.FixedInVersion.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int valnum = 0;
                                if (pair.Value.HasValue()) {
                                    valnum = pair.Value.ToInt();
                                }

                                // A non-zero id is remapped only when checkPermission or
                                // moveProject is set and the issue has a project. A version from
                                // another project is swapped for the same-named one, ignoring
                                // case, in the issue's project.
                                if (valnum != 0) {
                                    if (checkPermission || moveProject) {
                                        if (dto.Entity.ProjectId != 0) {
                                            var version = _versionManager.Get(valnum);

                                            if (dto.Entity.ProjectId != 0 && version != null && version.Entity.ProjectId != dto.Entity.ProjectId) {
                                                var allVersions = _versionManager.GetAll();

                                                var match = allVersions.Find(v => v.Entity.ProjectId == dto.Entity.ProjectId && v.Entity.Name.Equals(version.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase));

                                                // Example: version 40 named "2.1" belongs to project
                                                // 3, and the issue is now in project 5, where "2.1"
                                                // has id 57; the result is 57. With no match, the
                                                // current FixedInVersionId is kept, or 0 if it has
                                                // none.
                                                valnum = match == null ? dto.Entity.FixedInVersionId.GetValueOrDefault() : match.Entity.Id;
                                            }
                                        }
                                    }
                                    issue.FixedInVersionId = valnum;
                                }
                                else {
                                    // An empty value or 0 removes the fixed-in version.
                                    issue.FixedInVersionId = null;
                                }

                                continue;
                            }
                        case ItemAttributeVisibility.Resolution:
                        case ItemAttributeVisibility.ResolutionId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Resolution.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // An empty value or 0 leaves the resolution unchanged.
                                int ivalnum = 0;
                                if (pair.Value.HasValue()) {
                                    ivalnum = pair.Value.ToInt();
                                }
                                if (ivalnum == 0) {
                                    continue;
                                }

                                // Only checkPermission (not moveProject) maps the id. A resolution
                                // from another template is replaced by the one with the same label
                                // in the project's template, or the current resolution is kept.
                                if (checkPermission && dto.Entity.ProjectId != 0) {
                                    var newProject = _projectManager.Get(dto.Entity.ProjectId);
                                    var resolution = _metaManager.ResolutionGet(ivalnum);
                                    if (newProject != null && resolution != null && resolution.Entity.TemplateId != newProject.Entity.TemplateId) {
                                        var newResolution = _metaManager.ResolutionGet(newProject.Entity.TemplateId, resolution.Entity.Label);
                                        ivalnum = newResolution == null ? issue.ResolutionId : newResolution.Entity.Id;
                                    }
                                }

                                issue.ResolutionId = ivalnum;
                                continue;
                            }
                        case ItemAttributeVisibility.Description: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Description.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // A null value becomes an empty description.
                                issue.Description = pair.Value ?? string.Empty;
                                continue;
                            }
                        case ItemAttributeVisibility.Type:
                        case ItemAttributeVisibility.TypeId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Type.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int ival = 0;
                                if (pair.Value.HasValue()) {
                                    ival = pair.Value.ToInt();
                                }
                                // An empty value or 0 leaves the type unchanged.
                                if (ival == 0) {
                                    continue;
                                }

                                // The current type is read before the change. A reload is asked
                                // for only when the type really changes and the two types' screen
                                // views differ.
                                var type = _metaManager.TypeGet(issue.TypeId);
                                var val2 = _metaManager.TypeGet(ival);

                                if (type.Entity.Id != val2.Entity.Id && !Screen.IsSame(type.Entity.Screen.View, val2.Entity.Screen.View)) {
                                    extra.Add(new Pair<string, string>("reload", "reload"));
                                }

                                // With checkPermission and a project set, a type from another
                                // template is mapped by label to the project's template. If no
                                // label matches, the current type is kept.
                                if (checkPermission && dto.Entity.ProjectId != 0) {
                                    var newProject = _projectManager.Get(dto.Entity.ProjectId);
                                    var oldType = _metaManager.TypeGet(ival);
                                    if (newProject != null && oldType != null && oldType.Entity.TemplateId != newProject.Entity.TemplateId) {
                                        var newType = _metaManager.TypeGet(newProject.Entity.TemplateId, oldType.Entity.Label);
                                        ival = newType == null ? issue.TypeId : newType.Entity.Id;
                                    }
                                }
                                issue.TypeId = ival;
                                continue;
                            }
                        case ItemAttributeVisibility.Priority:
                        case ItemAttributeVisibility.PriorityId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Priority.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int ival = 0;

                                if (pair.Value.HasValue()) {
                                    ival = pair.Value.ToInt();
                                }

                                if (ival == 0) {
                                    continue;
                                }

                                if (checkPermission && dto.Entity.ProjectId != 0) {
                                    var newProject = _projectManager.Get(dto.Entity.ProjectId);
                                    // Same label mapping as for types: a priority from another
                                    // template is replaced by the same-labelled one, or the
                                    // current priority stays.
                                    var oldPriority = _metaManager.PriorityGet(ival);
                                    if (newProject != null && oldPriority != null && oldPriority.Entity.TemplateId != newProject.Entity.TemplateId) {
                                        var newPriority = _metaManager.PriorityGet(newProject.Entity.TemplateId, oldPriority.Entity.Label);
                                        ival = newPriority == null ? issue.PriorityId : newPriority.Entity.Id;
                                    }
                                }

                                issue.PriorityId = ival;
                                continue;
                            }
                        case ItemAttributeVisibility.Severity:
                        case ItemAttributeVisibility.SeverityId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Severity.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int ival = 0;

                                if (pair.Value.HasValue()) {
                                    ival = pair.Value.ToInt();
                                }

                                if (ival == 0) {
                                    continue;
                                }

                                if (checkPermission && dto.Entity.ProjectId != 0) {
                                    var newProject = _projectManager.Get(dto.Entity.ProjectId);
                                    // Same label mapping for severity: no label match in the
                                    // project's template keeps the current severity.
                                    var oldSeverity = _metaManager.SeverityGet(ival);
                                    if (newProject != null && oldSeverity != null && oldSeverity.Entity.TemplateId != newProject.Entity.TemplateId) {
                                        var newSeverity = _metaManager.SeverityGet(newProject.Entity.TemplateId, oldSeverity.Entity.Label);
                                        ival = newSeverity == null ? issue.SeverityId : newSeverity.Entity.Id;
                                    }
                                }

                                issue.SeverityId = ival;
                                continue;
                            }
                        case ItemAttributeVisibility.Status:
                        case ItemAttributeVisibility.StatusId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Status.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int ival = 0;

                                if (pair.Value.HasValue()) {
                                    ival = pair.Value.ToInt();
                                }

                                if (ival == 0) {
                                    continue;
                                }

                                if (checkPermission && dto.Entity.ProjectId != 0) {
                                    var newProject = _projectManager.Get(dto.Entity.ProjectId);
                                    // The posted status is first mapped by label into the
                                    // project's template, like type and priority.
                                    var oldStatus = _metaManager.StatusGet(ival);

                                    if (newProject != null && oldStatus != null && oldStatus.Entity.TemplateId != newProject.Entity.TemplateId) {
                                        var newStatus = _metaManager.StatusGet(newProject.Entity.TemplateId, oldStatus.Entity.Label);
                                        ival = newStatus == null ? issue.StatusId : newStatus.Entity.Id;
                                    }

                                    // make sure status change is part of workflow
                                    var workflow = _metaManager.StatusGetWorkflow(_metaManager.TypeGet(dto.Entity.TypeId).Entity, _metaManager.StatusGet(dto.Entity.StatusId).Entity, dto.Entity);
                                    // The workflow is built from dto.Entity's type and its status
                                    // before this change, and the type may already be updated by
                                    // an earlier pair. A target that is missing or disabled keeps
                                    // the current status. A null workflow places no limit.
                                    if (workflow != null) {
                                        if (workflow.Find(w => w.Entity.Id == ival && !w.Disabled) == null) {
                                            ival = issue.StatusId;
                                        }
                                    }
                                }
                                issue.StatusId = ival;
                                continue;
                            }

                        case ItemAttributeVisibility.Visibility: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Visibility.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                int ival = 0;

                                if (pair.Value.HasValue()) {
                                    ival = pair.Value.ToInt();
                                }

                                // An empty value or 0 leaves the visibility unchanged.
                                if (ival == 0) {
                                    continue;
                                }

                                issue.Visibility = ival;
                                continue;

                            }
                        case ItemAttributeVisibility.Components:
                        case ItemAttributeVisibility.ComponenIds: {
                                // Both keys are tested against the Components field.
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Components.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // The '|' list from the checkbox group becomes component ids. An
                                // empty group gives an empty list, which clears all components
                                // below.
                                var ids = pair.Value.SplitEntries();
                                if (checkPermission || moveProject) {
                                    if (dto.Entity.ProjectId != 0) {
                                        // get components that match ids (might be different project)
                                        var newcomps = new List<int>();
                                        // Components are loaded through a ComponentManager built
                                        // on this manager.
                                        var manager = new ComponentManager(this);
                                        foreach (var id in ids) {
                                            var component = manager.Get(id);
                                            // A component from another project is replaced by the
                                            // same-named one, ignoring case, in the issue's
                                            // project, or dropped if there is none. Ids that are
                                            // already local, or unknown, are kept as posted.
                                            if (dto.Entity.ProjectId != 0 && component != null && component.Entity.ProjectId != dto.Entity.ProjectId) {
                                                var allcomps = manager.GetProjectsComponents(dto.Entity.ProjectId);
                                                var match = allcomps.Find(v => v.Entity.Name.Equals(component.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase));
                                                if (match != null) {
                                                    newcomps.Add(match.Entity.Id);
                                                }
                                            }
                                            else {
                                                newcomps.Add(id);
                                            }
                                        }
                                        // If components were posted but none survived the mapping,
                                        // the issue keeps the components it already has rather
                                        // than ending up with none.
                                        if (newcomps.Count == 0 && ids.Count != 0) {
                                            newcomps = dto.Entity.GetComponents();
                                        }

                                        ids = newcomps;
                                    }
                                }

                                // The component list is replaced as a whole, not merged.
                                issue.ClearComponents();
                                issue.AddComponents(ids);

                                continue;
                            }

                        case ItemAttributeVisibility.Resources: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Resources.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // Resources are replaced as a whole from the '|' list, with no
                                // cross-project mapping. An empty group clears them.
                                issue.ClearResources();
                                issue.AddResources(pair.Value.SplitEntries());

                                continue;
                            }
                        case ItemAttributeVisibility.AffectedVersions: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.AffectedVersions.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // Affected versions are mapped like components: same-named
                                // versions in the issue's project replace foreign ones, unmatched
                                // ones are dropped.
                                var ids = pair.Value.SplitEntries();
                                if (checkPermission || moveProject) {
                                    if (dto.Entity.ProjectId != 0) {
                                        // get versions that match ids (might be different project)
                                        var newversions = new List<int>();
                                        foreach (var id in ids) {
                                            var version = _versionManager.Get(id);
                                            if (dto.Entity.ProjectId != 0 && version != null && version.Entity.ProjectId != dto.Entity.ProjectId) {
                                                var allVersions = _versionManager.GetAll();
                                                var match = allVersions.Find(v => v.Entity.ProjectId == dto.Entity.ProjectId && v.Entity.Name.Equals(version.Entity.Name, System.StringComparison.InvariantCultureIgnoreCase));
                                                if (match != null) {
                                                    newversions.Add(match.Entity.Id);
                                                }
                                            }
                                            else {
                                                newversions.Add(id);
                                            }
                                        }
                                        // If versions were posted but none matched, the current
                                        // affected versions are kept.
                                        if (newversions.Count == 0 && ids.Count != 0) {
                                            newversions = dto.Entity.GetAffectedVersions();
                                        }

                                        ids = newversions;
                                    }
                                }
                                // The affected version list is replaced as a whole.
                                issue.ClearAffectedVersions();
                                issue.AddAffectedVersions(ids);

                                continue;
                            }
                        case ItemAttributeVisibility.StartDate: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.StartDate.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // The posted text goes through ParseDate, whatever it contains.
                                issue.StartDate = ParseDate(pair.Value);
                                continue;

                            }
                        case ItemAttributeVisibility.DueDate: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.DueDate.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }


                                // Same as the start date: the due date is whatever ParseDate
                                // returns for the posted text.
                                issue.DueDate = ParseDate(pair.Value);
                                continue;
                            }
                        case ItemAttributeVisibility.EstimatedHours: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.EstimatedHours.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // -1 means "no change", so an empty value, or one that ToInt(-1)
                                // turns into -1, keeps the hours. Any other number, 0 included, is
                                // stored.
                                int valnum = -1;
                                if (pair.Value.HasValue()) {
                                    valnum = pair.Value.ToInt(-1);
                                }

                                if (valnum == -1) {
                                    continue;
                                }

                                issue.EstimatedHours = valnum;
                                continue;
                            }
                        case ItemAttributeVisibility.PercentComplete: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.PercentComplete.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // Same -1 rule as for hours: 0 is a real value, while empty input
                                // leaves the percentage unchanged.
                                int valnum = -1;
                                if (pair.Value.HasValue()) {
                                    valnum = pair.Value.ToInt(-1);
                                }

                                if (valnum == -1) {
                                    continue;
                                }

                                issue.PercentComplete = valnum;
                                continue;
                            }
                        case ItemAttributeVisibility.Points: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.Points.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // Same -1 rule again for points.
                                int valnum = -1;
                                if (pair.Value.HasValue()) {
                                    valnum = pair.Value.ToInt(-1);
                                }

                                if (valnum == -1) {
                                    continue;
                                }

                                issue.Points = valnum;
                                continue;
                            }
                        case ItemAttributeVisibility.OriginatorData: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.OriginatorData.ToString();

                                var test = GetField(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Entity.ProjectId, dto, new BaseAjaxController());

                                if (checkPermission && (test == null || !UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                // The originator data is stored as posted, with no conversion.
                                issue.OriginatorData = pair.Value;
                                continue;
                            }
                        case ItemAttributeVisibility.OrganizationId: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.OrganizationId.ToString();

                                // The organization is not tested through GetField or
                                // CanSeeAttribute, even with checkPermission. It is set only when
                                // the user belongs to the posted organization id.
                                if (!UserContext.PermissionsManager.IsInOrganization(pair.Value.ToInt())) {
                                    continue;
                                }

                                issue.OrganizationId = pair.Value.ToInt();
                            }
                            continue;
                        case ItemAttributeVisibility.SLA: {
                                field.Type = ScreenField.FieldType.Core;
                                field.Id = ItemAttributeVisibility.SLA.ToString();

                                // The SLA is tested with CanSeeAttribute only. GetField is not
                                // consulted for it.
                                if (checkPermission && (!UserContext.PermissionsManager.CanSeeAttribute(issue.Id == 0 ? ItemAction.Create : ItemAction.Edit, field, dto.Project, dto))) {
                                    continue;
                                }

                                issue.SLAId = pair.Value.ToInt();

                                // As with the parent, ToInt always gives a value, so 0 here means
                                // no SLA.
                                if (issue.SLAId.GetValueOrDefault() == 0 && issue.SLAId.HasValue) {
                                    issue.SLAId = default(int?);
                                }
                                else {
                                    // if slaid is being changed reset any SLA clock stuff
                                    if (request.Form["switchsla-clock"] == "1") {
                                        // When the form sends "switchsla-clock" as "1" and an SLA
                                        // is set, the clock restarts: no time passed, dated now in
                                        // UTC, status green.
                                        issue.SLAStatusTimePassed = 0;
                                        issue.SLAStatusDate = System.DateTime.UtcNow;
                                        issue.SLAStatus = Constants.SLAStatusGreen;
                                    }
                                }

                                // The break leaves the switch. Nothing follows it in the loop
                                // body, so it acts like continue.
                                break;
                            }
                    }
                }
            }

            var attachedFiles = new List<Pair<string, HttpPostedFileBase>>();

            // count tracks the position of each key in request.Files.Keys, including the skipped
            // "id" key. That keeps request.Files[count] aligned with key.
            int count = -1;
            foreach (string key in request.Files.Keys) {
                count++;
                if (string.Compare(key, "id", true) != 0) {
                    HttpPostedFileBase file = request.Files[key];
                    // A slot counts when it has bytes or a file name. Empty upload inputs are
                    // passed over.
                    if (file.ContentLength != 0 || !file.FileName.IsEmpty()) {
                        if (key.StartsWith("cf_", System.StringComparison.InvariantCulture)) {
                            // Custom field files are saved straight away. Here, unlike the form
                            // loop, there is no processed set or permission test.
                            _customFieldManager.SaveEdit(UserContext.Issue, key, request.Files[key], logAudit, moveProject);
                        }
                        else if (key.Contains("_widget_")) {
                            attachedFiles.Add(new Pair<string, HttpPostedFileBase>(key, request.Files[key]));
                        }
                        else {
                            // Any other file becomes an attachment linked to issue.Id, which is
                            // still 0 for an issue being created.
                            var attachment = new IssueAttachment();
                            attachment.IssueId = issue.Id;
                            var hpb = request.Files[count];
                            // A file with no name is not attached, even if it has content.
                            if (hpb.FileName.HasValue()) {
                                attachment.ContentLength = hpb.ContentLength;
                                attachment.ContentType = hpb.ContentType;
                                attachment.Name = hpb.FileName;
                                // The buffer is sized to the upload's reported length and filled
                                // from its input stream.
                                var savedData = new byte[hpb.ContentLength];
                                hpb.InputStream.Read(savedData, 0, hpb.ContentLength);
                                attachment.Content = savedData;
                                // The attachment is only added to the issue's list here. Nothing
                                // in this method stores it.
                                issue.Attachments.Add(attachment);
                                attachedFiles.Add(new Pair<string, HttpPostedFileBase>(key, request.Files[key]));
                            }
                        }
                    }
                }
            }

            // Returns Convert's result for the edited entity, which also reflects the project,
            // type and status remapping done above.
            return Convert(issue);
        }
    }
}
