/*
 * Builds the admin screens for rules and actions, both standalone ones and those tied to an SLA.
 * It lists and filters rules, renders the rule editor and its value pickers as HTML fragments, and
 * turns posted form data back into a saved RulesActions entity. Editor is the entry point for most
 * fragment requests. It branches on request values (showlog, mode, t) before falling back to the
 * full rule editor. SaveData parses JSON condition and action lists, derives the rule's event
 * flags from the fields and action types it finds, adds SLA stage defaults, saves, and then writes
 * the rule's Id back into its SLA. All work goes through Controller's request, cache and managers,
 * and the builder keeps no state of its own.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Unity;
using Action = Solvalix.Gemini.Commons.Entity.SLA.Action;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// A rule with an SLAId belongs to that SLA. A rule without one is standalone. The listing, the
    /// filter builder and the resequencing below treat the two groups separately.
    /// </summary>
    public class RulesSLARulesModelBuilder:BaseAdminModelBuilder
    {
        /// <summary>
        /// Lists only standalone rules. The filter is a pipe-separated list of condition field
        /// names, and a rule is kept when any of its conditions has a Field exactly equal
        /// (case-sensitive) to one of them. For "Status|Priority" the split gives
        /// ["Status","Priority"], so a rule with conditions Status and Resource passes. Empty
        /// entries from "||" are dropped, and an empty filter keeps every standalone rule.
        /// </summary>
        private BaseAdminModel GetModel(string ruleActionValues)
        {
            var rulesFiltered = ruleActionValues.EnsureValue().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var model = new RulesActionsAdminModel();
            var ruleActions = Controller.Cache.RulesActions.GetAll();
            if (rulesFiltered.Any())
            {
                model.RulesActions = ruleActions.FindAll(r => !r.SLAId.HasValue && r.Rules.Any(rule => rulesFiltered.Contains(rule.Field)));
            }
            else
            {
                model.RulesActions = ruleActions.FindAll(r => !r.SLAId.HasValue);
            }
            return model;
        }

        /// <summary>
        /// Unfiltered list: the empty filter splits into no names, so the else branch applies and
        /// every standalone rule is returned.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            return this.GetModel(string.Empty);
        }

        /// <summary>
        /// Hides the base overload and passes straight through to base formatting for SLA entities.
        /// </summary>
        protected string GetValue(SLAData entity, string property)
        {
            return base.GetValue(entity, property);
        }

        /// <summary>
        /// Display form of a property. Enabled is shown as localized Yes or No text, and any other
        /// property falls back to base formatting.
        /// </summary>
        protected string GetValue(RulesActions entity, string property)
        {
            if (string.Compare(property, "Enabled", true) == 0)
            {
                return !entity.Enabled ? Controller.GetResource(ResourceKeys.No) : Controller.GetResource(ResourceKeys.Yes);
            }
            return base.GetValue(entity, property);
        }

        /// <summary>
        /// Inline-edit read. For Enabled it returns the raw bool text ("True" or "False") rather
        /// than the Yes/No text GetValue produces. Other properties use the display form.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            var entity = Controller.Cache.RulesActions.Get(id);
            if (string.Compare(property, "Enabled", true) == 0)
            {
                return entity.Enabled.ToString();
            }
            return GetValue(entity, property);
        }

        /// <summary>
        /// Inline-edit write. The value is set on the cached entity through base.SetValue and saved
        /// with the rules manager. The display value of the entity that Update returns is sent
        /// back, so Enabled comes back as Yes or No.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            var entity = Controller.Cache.RulesActions.Get(id);
            base.SetValue(entity, property, value, false);
            var manager = new RulesActionsManager(Controller.IssueManager);
            return GetValue(manager.Update(entity), property);
        }

        /// <summary>
        /// Builds a rule from the posted form: base fields, conditions, actions and SLA stage
        /// defaults. It then saves, saves again if a custom action needs the rule's Id, and finally
        /// records the rule in its SLA's stage slot. Returns "OK" when all steps complete.
        /// </summary>
        public override object SaveData()
        {
            // An id of 0 means a new rule; any other id loads the existing rule, which is then
            // overwritten field by field.
            var id = Controller.Request["id"].ToInt();
            RulesActions rule;
            var manager = new RulesActionsManager(Controller.IssueManager);
            // The SLA manager is used twice: to read the SLA name for the stage condition, and to
            // store the rule's Id in the SLA afterwards.
            var slaManager = new SLAManager(manager);
            if (id == 0)
            {
                rule = new RulesActions();
            }
            else
            {
                rule = manager.Get(id);
            }
            // A missing Name or Description is stored as an empty string, not null.
            rule.Name = Controller.Request["Name"] ?? string.Empty;
            rule.Description = Controller.Request["Description"] ?? string.Empty;
            rule.SLAId = Controller.Request["SLAId"].ToInt();
            // A rule tied to an SLA is always enabled. The posted Enabled value counts only for
            // standalone rules.
            if (rule.SLAId > 0)
            {
                rule.Enabled = true;
            }
            else
            {
                rule.Enabled = Controller.Request["Enabled"].ToBool();
            }
            // Reset before the action loop. Only a SendEmail action turns it back on, so an edited
            // rule that no longer sends mail loses the flag.
            rule.OneTimeAction = false;

            // A posted SLAId of 0 is stored as null. Null is what marks a standalone rule in
            // GetModel, GetFilter and Resequence.
            if (rule.SLAId == 0)
            {
                rule.SLAId = null;
            }

            //Create Rule
            var rules = Solvalix.Foundation.Commons.Extensions.ToExtensions.FromJson<List<RuleData>>(Controller.Request["Rules"]);
            // The condition list is rebuilt from the posted JSON on every save, so the posted list
            // fully replaces any earlier conditions of an existing rule.
            rule.Rules = new List<Rule>();
            // These two flags make OnTimer depend on the order of the conditions. hasTimer records
            // that a date or SLA-time field has already been seen. hasIssue records that a
            // qualifying issue or commented event has already been seen.
            bool hasTimer = false;
            bool hasIssue = false;
            foreach (var ruleDefinition in rules)
            {
                var newRule = new Rule();
                newRule.Field = ruleDefinition.Field;
                var fieldToLower = newRule.Field.ToLower();
                // The field is matched in lower case, so "DueDate" and "duedate" select the same
                // case. The stored Field keeps the posted casing.
                switch (fieldToLower)
                {
                    case "createddate":
                    case "reviseddate":
                    case "duedate":
                    case "startdate":
                    case "slatimeleft":
                    case "slatimepassed":
                        // A time-based field that comes after a qualifying issue or commented
                        // condition leaves OnTimer as that event set it (false).
                        if(hasIssue)
                        {
                            break;
                        }
                        rule.OnTimer = true;
                        hasTimer = true;
                        break;
                    case "issue":
                    case "commented":
                        // Only exact "Created" or "Updated" (case-sensitive), or "true" in any
                        // casing, count as an event. Any other value is kept as an ordinary
                        // condition and does not touch OnTimer or hasIssue.
                        if (ruleDefinition.Value != "Created" && ruleDefinition.Value != "Updated" && ruleDefinition.Value.ToLower() != "true")
                        {
                            break;
                        }
                        hasIssue = true;
                        rule.OnTimer = false;
                        break;
                    default:
                        // An ordinary field clears OnTimer only until a time field has been seen.
                        // Traces: [Status, DueDate] gives false then true, ending true. [DueDate,
                        // Status] gives true and stays true. [DueDate, Issue=Created] ends false.
                        // With no conditions at all, OnTimer keeps whatever value the rule already
                        // had.
                        if (!hasTimer)
                        {
                            rule.OnTimer = false;
                        }
                        break;
                }
                newRule.Operator = ruleDefinition.Operator;
                newRule.Value = ruleDefinition.Value;
                rule.Rules.Add(newRule);
            }

            //Create Actions
            var actions = Solvalix.Foundation.Commons.Extensions.ToExtensions.FromJson<List<ActionData>>(Controller.Request["Actions"]);
            // Actions are rebuilt from the posted JSON in the same way, replacing any existing
            // list.
            rule.Actions = new List<Action>();
            // These flags record which SLA stage defaults are already among the posted actions, so
            // the stage block below does not add a second copy. hasNotify means an action sets the
            // SLA. hasMoveToResourceQueue and hasLogWork match their action types. hasCustomAction
            // is set by StopSLA.
            bool hasNotify = false;
            bool hasMoveToResourceQueue = false;
            bool hasLogWork = false;
            bool hasCustomAction = false;
            foreach (var action in actions)
            {
                var newAction = new Action();
                newAction.Parameters = action.Parameters;
                newAction.Type = action.Type.ToEnum(default(Action.ActionType));
                // Each action type switches on the event hooks it runs on. The hooks are only ever
                // set true in this method, never cleared, so an edited rule keeps any hook it
                // already had. Types not listed are added without changing any hook.
                switch (newAction.Type)
                {
                    case Action.ActionType.SetField:
                    case Action.ActionType.SetCustomField:
                    case Action.ActionType.RunCustomAction:
                    case Action.ActionType.SwitchSLA:
                        rule.OnBeforeCreate = true;
                        rule.OnBeforeUpdate = true;

                        //Check if there is already an SLA action
                        if(newAction.Parameters.Find(p => p.Equals("SLAID", StringComparison.InvariantCultureIgnoreCase) || p.Equals("SLA", StringComparison.InvariantCultureIgnoreCase)) != null)
                        {
                            // A parameter equal to "SLAID" or "SLA", in any casing, means this
                            // action already assigns the SLA. The entry stage then skips adding
                            // its own SetField SLAID action.
                            hasNotify = true;
                        }
                        break;
                    case Action.ActionType.SendEmail:
                        // SendEmail is the only action that runs on the after-create and
                        // after-update hooks. It is also the only one that marks the rule as a
                        // one-time action.
                        rule.OnAfterCreate = true;
                        rule.OnAfterUpdate = true;
                        rule.OneTimeAction = true;
                        break;
                    case Action.ActionType.StopSLA:
                        rule.OnBeforeCreate = true;
                        rule.OnBeforeUpdate = true;
                        // StopSLA sets hasCustomAction, and that is the flag the "stop" stage
                        // checks before adding its own StopSLA action.
                        hasCustomAction = true;
                        break;
                    case Action.ActionType.MoveToResourceQueue:
                        rule.OnBeforeCreate = true;
                        rule.OnBeforeUpdate = true;
                        hasMoveToResourceQueue = true;
                        break;
                    case Action.ActionType.AddWorkLog:
                        rule.OnBeforeCreate = true;
                        rule.OnBeforeUpdate = true;
                        hasLogWork = true;
                        break;
                    case Action.ActionType.StopProcessing:
                        rule.OnBeforeCreate = true;
                        rule.OnBeforeUpdate = true;
                        break;
                }

                rule.Actions.Add(newAction);
            }

            //Entry/Pause/Resume/Stop
            if(Controller.Request["HiddenAction"].HasValue())
            {
                // ruleData is the SLA this rule belongs to, or null for a standalone rule. Its
                // name becomes the value of the SLA Equal condition that the pause, resume and
                // stop stages prepend.
                var ruleData = rule.SLAId != null ? slaManager.Get(rule.SLAId.Value) : null;
                // The stage name is compared in lower case. A value other than the four stages
                // changes nothing in this block.
                switch(Controller.Request["HiddenAction"].ToLower())
                {
                    case "entry":
                        if (!hasNotify)
                        {
                            // Entry stage: adds a SetField action with parameters SLAID and the
                            // SLA id, unless a posted action already sets the SLA.
                            // GetValueOrDefault turns a null SLAId into "0". Entry is the only
                            // stage that sets StopProcessing here; the others leave it as loaded.
                            rule.Actions.Add(new Action() { Type = Action.ActionType.SetField, Parameters = new List<string> { "SLAID", rule.SLAId.GetValueOrDefault().ToString() } });
                        }
                        rule.StopProcessing = true;
                        break;
                    case "pause":
                        if (!hasMoveToResourceQueue)
                        {
                            // Pause stage: guarantees one MoveToResourceQueue action.
                            rule.Actions.Add(new Action() { Type = Action.ActionType.MoveToResourceQueue });
                        }
                        // Prepends the condition Field SLA, Operator Equal, Value set to the SLA
                        // name, unless an equal condition already exists (all three parts compared
                        // ignoring case). For an SLA named "Gold" this inserts SLA Equal Gold at
                        // index 0, so it is checked first. The step is skipped when there is no
                        // SLA.
                        if (ruleData != null && rule.Rules.Find(r => r.Field.Equals("SLA", StringComparison.InvariantCultureIgnoreCase) && r.Operator.Equals("Equal", StringComparison.InvariantCultureIgnoreCase) && r.Value.Equals(ruleData.Entity.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
                        {
                            rule.Rules.Insert(0, new Rule() { Field = "SLA", Operator = "Equal", Value = ruleData.Entity.Name});
                        }
                        break;
                    case "resume":
                        if (!hasLogWork)
                        {
                            // Resume stage: guarantees one AddWorkLog action, then adds the same
                            // SLA condition as pause.
                            rule.Actions.Add(new Action() { Type = Action.ActionType.AddWorkLog });
                        }
                        if (ruleData != null && rule.Rules.Find(r => r.Field.Equals("SLA", StringComparison.InvariantCultureIgnoreCase) && r.Operator.Equals("Equal", StringComparison.InvariantCultureIgnoreCase) && r.Value.Equals(ruleData.Entity.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
                        {
                            rule.Rules.Insert(0, new Rule() { Field = "SLA", Operator = "Equal", Value = ruleData.Entity.Name });
                        }
                        break;
                    case "stop":
                        if (!hasCustomAction)
                        {
                            // Stop stage: guarantees one StopSLA action, then adds the SLA
                            // condition under the same rule as pause and resume.
                            rule.Actions.Add(new Action() { Type = Action.ActionType.StopSLA });
                        }
                        if (ruleData != null)
                        {
                            if (rule.Rules.Find(r => r.Field.Equals("SLA", StringComparison.InvariantCultureIgnoreCase) && r.Operator.Equals("Equal", StringComparison.InvariantCultureIgnoreCase) && r.Value.Equals(ruleData.Entity.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
                            {
                                rule.Rules.Insert(0, new Rule() { Field = "SLA", Operator = "Equal", Value = ruleData.Entity.Name });
                            }
                        }
                        break;
                }
            }

            // The entity returned by Create or Update replaces rule, so the steps below see the
            // stored Id even for a new rule.
            if (id == 0)
            {
                rule = manager.Create(rule);
            }
            else
            {
                rule = manager.Update(rule);
            }

            // Save the Id to the parameters for the customaction in case of insert
            var customActionActions = rule.Actions.FindAll(a => a.Type == Action.ActionType.RunCustomAction && a.Parameters.Count == 1);
            // A RunCustomAction action with exactly one parameter gets a second one: a translation
            // key built from the SLA entity type, "label" and the rule's Id. The rule is then
            // saved again, because for a new rule the Id exists only after Create. Actions that
            // already carry two or more parameters are left unchanged.
            if (customActionActions.Any())
            {
                customActionActions.ForEach(v => v.Parameters.Add(TranslationConstants.GetKey(TranslatableEntities.SLA, "label", rule.Id)));
                rule = manager.Update(rule);
            }

            //Update SLA
            if (rule.SLAId.GetValueOrDefault() != 0)
            {
                // Links the rule back to its SLA. The stage name picks which of EntryRules,
                // PauseRules, ResumeRules or StopRules stores rule.Id. With a stage value outside
                // the four, Update still runs on the unchanged SLA. With no stage value, the SLA
                // is not touched.
                var sla = slaManager.Get(rule.SLAId.Value);
                if (sla != null)
                {
                    if (Controller.Request["HiddenAction"].HasValue())
                    {
                        switch(Controller.Request["HiddenAction"].ToLower())
                        {
                            case "entry":
                                sla.Entity.EntryRules = rule.Id;
                                break;
                            case "pause":
                                sla.Entity.PauseRules = rule.Id;
                                break;
                            case "resume":
                                sla.Entity.ResumeRules = rule.Id;
                                break;
                            case "stop":
                                sla.Entity.StopRules = rule.Id;
                                break;
                        }
                        slaManager.Update(sla.Entity);
                    }
                }
            }

            return "OK";
        }

        /// <summary>
        /// Returns the rendered execution log of one rule, or an empty string when the id is 0 or
        /// no rule has that id.
        /// </summary>
        private string ShowLog()
        {
            var id = Controller.Request["Id"].ToInt();

            if (id == 0)
            {
                return string.Empty;
            }

            var ruleAction = new RulesActionsManager(Controller.IssueManager).Get(id);

            if(ruleAction == null)
            {
                return string.Empty;
            }

            // Messages are looked up by the source "Rules & Actions" and the rule's name followed
            // by " - ".
            var rows = Controller.GeminiContext.SystemMessages.GetBySource("Rules & Actions", ruleAction.Name + " - ", 100);

            foreach (var row in rows)
            {
                //Remove prefix
                var index = row.Message.IndexOf(ruleAction.Name + " - ");
                // The 3 is the length of " - ". For Name "Escalate" and message "Escalate - Email
                // sent", index is 0 and Substring(0 + 8 + 3) leaves "Email sent". Any text before
                // the match is dropped along with the prefix.
                if (index >= 0)
                {
                    row.Message = row.Message.Substring(index + ruleAction.Name.Length + 3);
                }
            }

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesMessages.cshtml", rows);
        }

        /// <summary>
        /// Creates a new rule from an existing one. Returns "Invalid rule" when the id is 0 or
        /// unknown, and an empty string after the copy is created.
        /// </summary>
        private string Copy()
        {
            var id = Controller.Request["Id"].ToInt();

            if (id == 0)
            {
                return "Invalid rule";
            }

            var manager = new RulesActionsManager(Controller.IssueManager);
            var rule = manager.Get(id);

            if (rule == null)
            {
                return "Invalid rule";
            }

            var copy = new RulesActions();

            // The copy starts disabled and detached from any SLA, with Sequence 0 and "Copy of "
            // before its name and description. Its Rules and Actions are assigned straight from
            // the source entity.
            copy.Enabled = false;
            copy.Description = "Copy of " + rule.Description;
            copy.Name = "Copy of " + rule.Name;
            copy.OnAfterCreate = rule.OnAfterCreate;
            copy.OnAfterUpdate = rule.OnAfterUpdate;
            copy.OnBeforeCreate = rule.OnBeforeCreate;
            copy.OnBeforeUpdate = rule.OnBeforeUpdate;
            copy.OneTimeAction = rule.OneTimeAction;
            copy.OnTimer = rule.OnTimer;
            copy.Rules = rule.Rules;
            copy.Actions = rule.Actions;
            copy.Sequence = 0;
            copy.SLAId = null;
            copy.StopProcessing = rule.StopProcessing;

            manager.Create(copy);

            return "";
        }

        /// <summary>
        /// Dispatch order matters. showlog wins over mode, mode over t, and only when none of them
        /// matches is the full rule editor rendered.
        /// </summary>
        public override string Editor()
        {
            if (Controller.Request["showlog"].HasValue())
            {
                return ShowLog();
            }
            if (Controller.Request["mode"] == "copy")
            {
                return Copy();
            }
            if (Controller.Request["mode"] == "filter")
            {
                return GetFilter();
            }
            if (Controller.Request["mode"] == "filteredTable")
            {
                return GetFilteredTable(Controller.Request["ruleFilter"]);
            }

            // t picks a value-editor fragment. "fv" gives the value input for a condition field.
            // "av" gives the parameter inputs for an action type. "afv" gives the value input for
            // a field chosen in a set-field action.
            var type = Controller.Request["t"];
            if (type.HasValue())
            {
                if (type.Equals("fv", StringComparison.InvariantCultureIgnoreCase))
                {
                    var field = Controller.Request["rule-field"];
                    // Each known field returns a drop-down. Fields not listed here fall through to
                    // the custom-field check and then to the plain text box at the end.
                    switch (field.ToLower())
                    {
                        case "priority":
                            // Meta lists are reduced to distinct labels and sorted. The SelectList
                            // uses each label as both value and text.
                            var priorities = Controller.Cache.Meta.PriorityGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(priorities));
                        case "status":
                            var statuses = Controller.Cache.Meta.StatusGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(statuses));
                        case "component":
                            var components = Controller.Cache.Components.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(components));
                        case "version":
                            // "None" is placed before the sorted version names, so it always stays
                            // first.
                            var versions = new List<string> { "None" };
                            versions.AddRange(Controller.Cache.Versions.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p));
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(versions));
                        case "projectlabel":
                            var projectLabels = Controller.Cache.ProjectLabels.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(projectLabels));
                        case "visibilitygroups":
                            var projectGroups = Controller.Cache.ProjectGroups.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(projectGroups));
                        case "severity":
                            var severities = Controller.Cache.Meta.SeverityGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(severities));
                        case "type":
                            var types = Controller.Cache.Meta.TypeGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(types));
                        case "resolution":
                            var resolutions = Controller.Cache.Meta.ResolutionGet().Select(p => p.Label).Distinct().OrderBy(p => p); ;
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(resolutions));
                        case "project":
                            var projects = Controller.Cache.Projects.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(projects));
                        case "resource":
                        case "reportedby":
                            // Only active users with a positive Id are listed, plus a pseudo-user
                            // with Id -3 labelled "{Current User}". Distinct on the anonymous type
                            // compares Id and Name together, and the value posted is the Id.
                            var users = Controller.Cache.Users.FindAll(u => u.Active && u.Id > 0);
                            users.Add(new User() { Id = -3, Firstname = "{Current User}" });
                            var us = users.Select(p => new { Id = p.Id, Name = p.Fullname }).Distinct().OrderBy(p => p.Name);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(us, "Id", "Name"));
                        case "source":
                        case "commentsource":
                            // Source values are the names of custom fields that are combos or
                            // lists.
                            var sources = Controller.Cache.CustomFields.GetAll().Where(c => c.IsCombo || c.IsList).Select(c => c.Name).Distinct().OrderBy(c => c);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(sources));
                        case "sourcetype":
                        case "commentsourcetype":
                            // The values are the names of the IssueOriginatorType enum, in
                            // alphabetical order.
                            var sourcesType = Enum.GetNames(typeof(IssueOriginatorType)).OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(sourcesType));
                        case "sla":
                            var sla = Controller.Cache.SLA.GetAll().Select(p => p.Name).OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(sla));
                        case "issue":
                            var issueActions = new List<string> { "Created", "Updated" };
                            // Offers exactly "Created" and "Updated", the values SaveData's
                            // condition switch treats as issue events.
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(issueActions));
                        case "slatimeleft":
                        case "slatimepassed":
                            // SLA time fields get a text box with the extra "masked" class instead
                            // of a list.
                            return "<input type='text' id='rule-value' class='input-size5 rtxt valign-top masked' />";
                        case "user":
                            var userGroups = Controller.Cache.ProjectGroups.GetAll().Select(p => new { Id = p.Id, Name = p.Name }).Distinct().OrderBy(p => p.Name);
                            // The user field lists project groups, posting the group Id and
                            // showing its name.
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(userGroups, "Id", "Name"));
                        case "organization":
                            var org = Controller.Cache.Organizations.GetAll().Select(p => new { Id = p.Id, Name = p.Name }).Distinct().OrderBy(p => p.Name);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(org, "Id", "Name"));
                    }
                    // A "cf_" prefix names a custom field. The name after the first three
                    // characters is passed to CustomFieldManager.Get.
                    if (field.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var cf = Controller.CustomFieldManager.Get(field.Substring(3));                        
                        // Only type codes L, U, V, M and C produce a drop-down. Any other type
                        // falls through to the plain text box.
                        switch (cf.Entity.Type)
                        {
                            case "L":
                            case "U":
                            case "V":
                            case "M":
                            case "C":
                                var availableValues = new List<CustomFieldLookupData>();
                                if (!cf.Entity.IsStaticLookup)
                                {
                                    // A non-static lookup is loaded through LoadLookup.
                                    availableValues = Controller.GeminiContext.CustomFields.LoadLookup(cf.Entity, null);
                                }
                                else
                                {
                                    // A static lookup merges LookupData from every custom field
                                    // that shares this name (ignoring case), keeping the first
                                    // entry for each Value ignoring case. Two "Region" fields with
                                    // {North, South} and {south, East} yield North, South, East.
                                    var cfs = Controller.CustomFieldManager.GetAll();
                                    var ncfs = cfs.FindAll(c => c.Entity.Name.Equals(cf.Entity.Name, StringComparison.InvariantCultureIgnoreCase));
                                    foreach(var customField in ncfs)
                                    {
                                        foreach(var l in customField.Entity.LookupData)
                                        {
                                            if(availableValues.Find(d=>d.Value.Equals(l.Value, StringComparison.InvariantCultureIgnoreCase)) == null)
                                            {
                                                availableValues.Add(l);
                                            }
                                        }
                                    }
                                }
                                return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/RulesFieldValues.cshtml", new SelectList(availableValues, "Key", "Value"));
                        }
                    }

                    //Default
                    return @"<input type='text' id='rule-value' class='input-size5 rtxt valign-top' />";
                }
                if (type.Equals("av", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Action editors are chosen by the posted action type. Types with no case
                    // return an empty string.
                    var actionType = Controller.Request["action-type"].ToEnum(default(Action.ActionType));
                    switch (actionType)
                    {
                        case Action.ActionType.SendEmail:
                            var templates = new SelectList(GeminiApp.Container.Resolve<IAlertTemplates>().GetAll().FindAll(t => t.AlertType == AlertTemplateType.RuleEmail), "Id", "Label");
                            // SendEmail gets a free-text "To" box plus a template drop-down
                            // limited to RuleEmail alert templates, posting the template Id.
                            return "To: <input type='text' id='rule-value' class='input-size5 atxt valign-top' />&nbsp;&nbsp;Template: " + BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", templates);
                        case Action.ActionType.RunCustomAction:
                            return "Reason: <input type='text' id='rule-value' class='input-size5 atxt valign-top' />";
                        case Action.ActionType.SetField:
                            // For SetField, each pair holds the field key posted back and the
                            // label shown. The list is sorted by label before rendering.
                            var fields = new List<Pair<string, string>>
                            {
                                new Pair<string, string>("Priority", "Priority"),
                                new Pair<string, string>("Status", "Status"),
                                new Pair<string, string>("Severity", "Severity"),
                                new Pair<string, string>("Type", "Type"),
                                new Pair<string, string>("Resolution", "Resolution"),
                                new Pair<string, string>("StartDate", "Start Date"),
                                new Pair<string, string>("DueDate", "Due Date"),
                                new Pair<string, string>("Resource", "Resource"),
                                new Pair<string, string>("PercentComplete", "Percent Complete"),
                                new Pair<string, string>("SLA","SLA"),
                                new Pair<string, string>("Followers","Followers"),
                                new Pair<string, string>("Component","Component"),
                                new Pair<string, string>("Version","Version")
                            };
                            fields.Sort(delegate (Pair<string, string> x, Pair<string, string> y) { return x.Value.CompareTo(y.Value); });
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSetField.cshtml", new SelectList(fields, "Key", "Value"));
                        case Action.ActionType.SwitchSLA:
                            var data = Controller.Cache.SLA.GetAll();
                            // SLAs are sorted by name with a plain string CompareTo, and the list
                            // posts the SLA Id.
                            data.Sort(delegate (SLAData x, SLAData y) { return x.Name.CompareTo(y.Name); });
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSwitchSLA.cshtml", new SelectList(data, "Id", "Name"));
                        case Action.ActionType.SetCustomField:
                            // Custom field options post "cf_" plus the name with "&"
                            // percent-encoded as "%26". Distinct on the anonymous type collapses
                            // custom fields that share a name.
                            var cf = Controller.CustomFieldManager.GetAll().Select(c=> new { Id = "cf_" + c.Entity.Name.Replace("&", "%26"), Name = c.Entity.Name }).Distinct().OrderBy(c => c.Name);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSetField.cshtml", new SelectList(cf, "Id","Name"));
                        default:
                            return string.Empty;
                    }
                }
                else if (type.Equals("afv", StringComparison.InvariantCultureIgnoreCase))
                {
                    var field = Controller.Request["action-field"];
                    if (field.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Every custom field with the name after "cf_" is matched ignoring case,
                        // and the first one decides the type. With no match, nothing is rendered.
                        var cf = Controller.CustomFieldManager.GetAll().FindAll(c => c.Entity.Name.Equals(field.Substring(3), StringComparison.InvariantCultureIgnoreCase));
                        if (cf.Count == 0)
                        {
                            return string.Empty;
                        }

                        // Type codes Y, D, N, R and T get a text box. L, U, V, M and C get a
                        // drop-down. Any other code gives an empty string.
                        switch (cf[0].Entity.Type)
                        {
                            case "Y":
                            case "D":
                            case "N":
                            case "R":
                            case "T":
                                return @"<input type='text' id='rule-value' class='input-size5 rtxt valign-top' />";
                            case "L":
                            case "U":
                            case "V":
                            case "M":
                            case "C":
                                var availableValues = new List<CustomFieldLookupData>();
                                if (!cf[0].Entity.IsStaticLookup)
                                {
                                    availableValues = Controller.GeminiContext.CustomFields.LoadLookup(cf[0].Entity, null);
                                }
                                else
                                {                                  
                                    // Static lookups are merged the same way as in the condition
                                    // editor, but only over the fields already matched above,
                                    // again keeping the first Value ignoring case.
                                    foreach (var customField in cf)
                                    {
                                        foreach (var l in customField.Entity.LookupData)
                                        {
                                            if (availableValues.Find(d => d.Value.Equals(l.Value, StringComparison.InvariantCultureIgnoreCase)) == null)
                                            {
                                                availableValues.Add(l);
                                            }
                                        }
                                    }
                                }
                                
                                return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(availableValues, "Key", "Value"));
                        }
                        return string.Empty;
                    }

                    switch (field.ToLower())
                    {
                        case "priority":
                            var priorities = Controller.Cache.Meta.PriorityGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(priorities));
                        case "status":
                            var statuses = Controller.Cache.Meta.StatusGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(statuses));
                        case "severity":
                            var severities = Controller.Cache.Meta.SeverityGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(severities));
                        case "type":
                            var types = Controller.Cache.Meta.TypeGet().Select(p => p.Label).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(types));
                        case "resolution":
                            var resolutions = Controller.Cache.Meta.ResolutionGet().Select(p => p.Label).Distinct().OrderBy(p => p); ;
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(resolutions));
                        case "resource":
                            // Resource options are the resources of all active projects, posted by
                            // Username. Two pseudo entries go on top: Username "-3" ({Current
                            // User}) first and "0" (None) second.
                            var assignees = Controller.UserManager.GetProjectResources(Controller.ProjectManager.GetActive().Select(p => p.Entity.Id).ToList(), false).Select(u => u.Entity).ToList();
                            assignees.Insert(0, new User() { Username = "-3", Firstname = "{Current User}" });
                            assignees.Insert(1, new User() { Username = "0", Firstname = "None" });
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(assignees, "Username", "Fullname"));
                        case "followers":
                            var followers = Controller.UserManager.GetActiveUsers(true, 0).Select(u => u.Entity).ToList();
                            // Because the second Insert at index 1 pushes {Resources} down, the
                            // list starts with {Current User}, {Reporter}, {Resources}, followed
                            // by active users.
                            followers.Insert(0, new User() { Username = "-3", Firstname = "{Current User}" });
                            followers.Insert(1, new User() { Username = "-4", Firstname = "{Resources}" });
                            followers.Insert(1, new User() { Username = "-5", Firstname = "{Reporter}" });
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(followers, "Username", "Fullname"));
                        case "sla":
                            // Here an SLA is posted by its Id, whereas the condition editor for
                            // the SLA field posts the SLA name.
                            var sla = Controller.Cache.SLA.GetAll().OrderBy(p => p.Name);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(sla, "Id", "Name"));
                        case "component":
                            var components = Controller.Cache.Components.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p);
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(components));
                        case "version":
                            var versions = new List<string> { "None" };
                            versions.AddRange(Controller.Cache.Versions.GetAll().Select(p => p.Name).Distinct().OrderBy(p => p));
                            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/ActionSingleSelect.cshtml", new SelectList(versions));
                    }

                    //Default
                    return @"<input type='text' id='rule-value' class='input-size5 rtxt valign-top' />";
                }
            }

            // Default path: render the full rule editor for an existing rule, or for a new one
            // when the id is 0 or unknown.
            var id = Controller.Request["Id"].ToInt();
            var rule = new RulesActionsManager(Controller.IssueManager).Get(id);
            if (rule == null)
            {
                // A new rule takes its SLAId from the request and starts enabled.
                rule = new RulesActions();
                rule.SLAId = Controller.Request["SLAId"].ToInt();
                rule.Enabled = true;

                // When a stage type is given, the new rule is prefilled with the same defaults
                // SaveData adds for each stage: the SLAID setter for entry, the queue move, work
                // log or SLA stop action for the others, and the SLA Equal condition when the SLA
                // is found.
                if (rule.IsNew && Controller.Request["type"].HasValue())
                {
                    var slaManager = new SLAManager(Controller.IssueManager);
                    var slaData = slaManager.Get(rule.SLAId.GetValueOrDefault());
                    //Insert some actions/rules
                    switch (Controller.Request["type"].ToLower())
                    {
                        case "entry":
                            rule.Actions.Insert(0, new Action() { Type = Action.ActionType.SetField, Parameters = new List<string> { "SLAID", rule.SLAId.ToString() } });
                            break;
                        case "pause":
                            rule.Actions.Insert(0, new Action() { Type = Action.ActionType.MoveToResourceQueue });
                            if (slaData != null)
                            {
                                rule.Rules.Insert(0, new Rule() { Field="SLA", Operator="Equal", Value = slaData.Entity.Name });
                            }
                            break;
                        case "resume":
                            rule.Actions.Insert(0, new Action() { Type = Action.ActionType.AddWorkLog });
                            if (slaData != null)
                            {
                                rule.Rules.Insert(0, new Rule() { Field = "SLA", Operator = "Equal", Value = slaData.Entity.Name });
                            }
                            break;
                        case "stop":
                            rule.Actions.Insert(0, new Action() { Type = Action.ActionType.StopSLA });
                            if (slaData != null)
                            {
                                rule.Rules.Insert(0, new Rule() { Field = "SLA", Operator = "Equal", Value = slaData.Entity.Name });
                            }
                            break;
                    }
                }
            }

            var model = new RulesActionsModel(rule);
            // The stage type is carried into the model as HiddenAction, defaulting to "none".
            // "none" matches no stage case in SaveData.
            model.HiddenAction = Controller.Request["type"] ?? "none";
            var html = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/Rules.cshtml", model);
            return html;
        }

        /// <summary>
        /// Renders the standalone rules table filtered by a pipe-separated list of field names, as
        /// parsed by GetModel(string).
        /// </summary>
        private string GetFilteredTable(string value)
        {
            var model = GetModel(value);
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/RulesTable.cshtml", model);
        }

        /// <summary>
        /// Collects the distinct condition field names used by standalone rules and joins them with
        /// "|". For Status and Priority this gives "Status|Priority", the format GetModel(string)
        /// splits. With no conditions the result is an empty string.
        /// </summary>
        private string GetFilter()
        {
            var manager = new RulesActionsManager(Controller.IssueManager);
            var rules = manager.GetAll();
            var fieldNames = rules.Where(r => !r.SLAId.HasValue).SelectMany(r => r.Rules).Select(r => r.Field).Distinct(); 

            if (fieldNames.Any())
            {
                return fieldNames.Aggregate((s1, s2) => s1 = s1 + "|" + s2);
            }
            return string.Empty;
        }

        /// <summary>
        /// Blank editor for a new standalone rule, enabled by default, with no stage prefill.
        /// </summary>
        public override string Add()
        {
            var model = new RulesActionsModel(new RulesActions());
            model.Enabled = true;
            var html = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/RulesSLA/Editors/Rules.cshtml", model);
            return html;
        }

        /// <summary>
        /// Builds the confirmation text "Delete {name}?" from the stored rule.
        /// </summary>
        public override string DeleteMessage(int id)
        {
            var entity = new RulesActionsManager(Controller.IssueManager).Get(id);
            return string.Format("Delete {0}?", entity.Name);
        }

        /// <summary>
        /// Deletes by the Id of the loaded entity and returns an empty string.
        /// </summary>
        public override string DeleteAction(int id)
        {
            var manager = new RulesActionsManager(Controller.IssueManager);
            var entity = manager.Get(id);

            manager.Delete(entity.Id);
            return string.Empty;
        }

        /// <summary>
        /// SLA-bound rules are numbered from 1 in the order GetAll returns them, and each is saved
        /// at once. Three such rules get 1, 2, 3 with three Update calls. Standalone rules are left
        /// to base.Resequence, which is given Update and a setter for Sequence.
        /// </summary>
        public override string Resequence()
        {
            var manager = new RulesActionsManager(Controller.IssueManager);
            var all = manager.GetAll();
            var singles = all.FindAll(s => !s.SLAId.HasValue);
            var slas = all.FindAll(s => s.SLAId.HasValue);
            int seq = 1;
            slas.ForEach(s => { s.Sequence = seq++; manager.Update(s); });
            return base.Resequence(singles, manager.Update, (entity, sequence) => entity.Sequence = sequence);
        }

        /// <summary>
        /// Shape of each item in the posted "Rules" JSON. SaveData copies Field, Operator and
        /// Value; Id is not read.
        /// </summary>
        private class RuleData
        {
            public int Id { get; set; }

            public string Field { get; set; }

            public string Value { get; set; }

            public string Operator { get; set; }
        }

        /// <summary>
        /// Shape of each item in the posted "Actions" JSON. Type is a string parsed into
        /// ActionType, and Parameters is assigned to the new action as posted.
        /// </summary>
        private class ActionData
        {
            public int Id { get; set; }

            public string Type { get; set; }

            public List<string> Parameters { get; set; }
        }
    }
}
