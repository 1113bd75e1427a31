/*
 * Builds a display-ready copy of a rules-and-actions entity. The constructor copies the source's
 * properties, then turns each action and each rule into one readable string. Action strings go
 * into ActionParameters in the same order as Actions, and rule strings into RulesParameters in the
 * same order as Rules, so a view can pair them by index. Names come from the application cache and
 * container: alert templates, SLAs, users, project groups, organizations and custom fields.
 * CustomFields ends up holding a cf_-prefixed key and screen label for each cached custom field.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Infrastructure.Helpers;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class RulesActionsModel : RulesActions
    {

        #region Constructors

        public RulesActionsModel(RulesActions ra)
        {
            // Starts empty and is filled only after the rules loop.
            CustomFields = new List<Pair<string, string>>();

            // Each switch branch below adds exactly one string per action, so this list's count
            // always matches Actions.Count.
            ActionParameters = new List<string>(ra.Actions.Count);

            RulesParameters = new List<string>(ra.Rules.Count);

            // Actions and Rules are assigned by reference, so this model shares the source's lists
            // rather than copying them.
            Actions = ra.Actions;

            Created = ra.Created;

            Description = ra.Description;

            Enabled = ra.Enabled;

            Id = ra.Id;

            Name = ra.Name;

            OnAfterCreate = ra.OnAfterCreate;

            OnAfterUpdate = ra.OnAfterUpdate;

            OnBeforeCreate = ra.OnBeforeCreate;

            OnBeforeUpdate = ra.OnBeforeUpdate;

            OneTimeAction = ra.OneTimeAction;

            OnTimer = ra.OnTimer;

            Revised = ra.Revised;

            Rules = ra.Rules;

            SLAId = ra.SLAId;

            Timestamp = ra.Timestamp;

            HiddenAction = string.Empty;

            // Only RuleAction templates are kept; they are used to name the template of a
            // SendNotification action.
            var alertTemplates = GeminiApp.Container.Resolve<Contracts.Business.IAlertTemplates>().GetAll().FindAll(t => t.AlertType == AlertTemplateType.RuleAction);

            var slas = GeminiApp.Cache().SLA.GetAll();

            foreach (var action in Actions)
            {
                switch (action.Type)
                {
                    case Commons.Entity.SLA.Action.ActionType.ExecuteWorkflow:
                        // The first parameter is shown unchanged, or an empty string if there are
                        // no parameters.
                        ActionParameters.Add(action.Parameters.Count == 0 ? string.Empty : action.Parameters[0]);
                        break;
                    case Commons.Entity.SLA.Action.ActionType.SendNotification:
                        // Parameter 0 holds the recipients and parameter 1 an optional template
                        // id. For example, ["Managers", "7"] with template 7 labelled "Urgent"
                        // gives "Managers, using Urgent template". An id of 0 or below, or one
                        // with no match, leaves the recipients unchanged.
                        string recipients = action.Parameters.Count == 0 ? string.Empty : action.Parameters[0];

                        if (action.Parameters.Count > 1)
                        {
                            var tid = action.Parameters[1].ToInt();

                            if (tid > 0)
                            {
                                var template = alertTemplates.Find(t => t.Id == tid);

                                if (template != null)
                                    recipients += ", using " + template.Label + " template";
                            }
                        }

                        ActionParameters.Add(recipients);
                        break;
                    case Commons.Entity.SLA.Action.ActionType.Attribute:
                    case Commons.Entity.SLA.Action.ActionType.Custom:
                        // Parameter 0 names the attribute and parameter 1 holds its new value.
                        // Most attributes render as "name to value", and the cases below replace
                        // known ids with readable text.
                        string value = action.Parameters.Count == 0 ? string.Empty : action.Parameters[0];

                        if (value.Equals("slaid", StringComparison.InvariantCultureIgnoreCase) || value.Equals("sla", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Both "sla" and "slaid" give "SLA to <name>". When no cached SLA
                            // matches, the raw parameter text is used instead.
                            SLAData sla = null;

                            if (action.Parameters.Count > 1)
                                sla = slas.Find(s => s.Id == action.Parameters[1].ToInt());

                            if (sla != null)
                                value = "SLA to " + sla.Name;
                            else
                                value = "SLA to " + (action.Parameters.Count > 1 ? action.Parameters[1] : string.Empty);
                        }
                        else if (value.Equals("resource", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (action.Parameters.Count > 1)
                                value += " to " + (action.Parameters[1] == "0" ? "None" : action.Parameters[1].Replace("-3", "{Current User}"));
                        }
                        else if (value.Equals("followers", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (action.Parameters.Count > 1)
                            {
                                // The placeholders are checked in the order -3, -4, -5, and only
                                // the first one found is replaced. For example, "-3,-4" gives
                                // "{Current User},-4".
                                if (action.Parameters[1].Contains("-3"))
                                    value += " to " + action.Parameters[1].Replace("-3", "{Current User}");
                                else if (action.Parameters[1].Contains("-4"))
                                    value += " to " + action.Parameters[1].Replace("-4", "{Resources}");
                                else if (action.Parameters[1].Contains("-5"))
                                    value += " to " + action.Parameters[1].Replace("-5", "{Reporter}");
                                else
                                    value += " to " + action.Parameters[1];
                            }
                        }
                        else if (action.Parameters.Count > 1)
                        {
                            value += " to " + action.Parameters[1];
                        }

                        ActionParameters.Add(value);
                        break;
                    case Commons.Entity.SLA.Action.ActionType.SLA:
                        // Parameter 0 is the SLA id and parameter 1 equal to "1" means the clock
                        // restarts. For example, ["4","1"] with SLA 4 named "Gold" gives "to Gold
                        // and clock will be restarted".
                        int slaId = action.Parameters.Count == 0 ? 0 : action.Parameters[0].ToInt();

                        var sslaTemp = slas.Find(s => s.Id == slaId);

                        var apply = "kept as is";

                        if (action.Parameters.Count > 1 && action.Parameters[1] == "1")
                            apply = "restarted";

                        if (sslaTemp != null)
                            value = "to " + sslaTemp.Name + " and clock will be " + apply;
                        else
                            value = "to " + (action.Parameters.Count == 0 ? slaId.ToString() : action.Parameters[0]) + " and clock will be " + apply;

                        ActionParameters.Add(value);

                        break;
                    case Commons.Entity.SLA.Action.ActionType.Escalate:
                    case Commons.Entity.SLA.Action.ActionType.AddTime:
                    case Commons.Entity.SLA.Action.ActionType.RemoveTime:

                        // These types show only the name of the SLA given by parameter 1. The
                        // string is empty when that parameter is missing or matches no cached SLA.
                        var v = "";

                        if (action.Parameters.Count > 1)
                        {
                            var s = slas.Find(s1 => s1.Id == action.Parameters[1].ToInt());

                            if (s != null)
                                v = s.Name;
                        }

                        ActionParameters.Add(v);
                        break;
                    default:
                        // Unhandled types still add an entry so ActionParameters stays
                        // index-aligned with Actions.
                        ActionParameters.Add(string.Empty);
                        break;
                }
            }

            var customFields = GeminiApp.Cache().CustomFields.GetAll();

            foreach (var rule in ra.Rules)
            {
                var field = rule.Field;

                var value = rule.Value;

                // The value is a comma list of user ids, shown as full names sorted alphabetically
                // and joined with ", ". If -3 is present, {Current User} is appended after the
                // names.
                if (rule.Field.Equals("resource", StringComparison.InvariantCultureIgnoreCase) ||
                    rule.Field.Equals("reportedby", StringComparison.InvariantCultureIgnoreCase))
                {
                    var users = value.ToIntList(',', true);

                    var resources = GeminiApp.Cache().Users.FindAll(u => users.Contains(u.Id));

                    resources.Sort((x, y) => x.Fullname.CompareTo(y.Fullname));

                    var buffer = new StringBuilder();

                    resources.ForEach(u => buffer.AppendFormat("{0}, ", u.Fullname));

                    if (users.Contains(-3))
                        buffer.Append("{Current User}, ");

                    // Drops the trailing ", ". If no id matched anything, the raw id list is kept.
                    value = buffer.Length > 0 ? buffer.ToString(0, buffer.Length - 2) : value;
                }
                else if (rule.Field.Equals("user", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For the "user" field, the ids are project group ids and are shown as sorted
                    // group names.
                    var groups = value.ToIntList(',', true);

                    var temp = GeminiApp.Cache().ProjectGroups.FindAll(p => groups.Contains(p.Id));

                    temp.Sort((x, y) => x.Name.CompareTo(y.Name));

                    var buffer = new StringBuilder();

                    temp.ForEach(g => buffer.AppendFormat("{0}, ", g.Name));

                    value = buffer.Length > 0 ? buffer.ToString(0, buffer.Length - 2) : value;
                }
                else if (rule.Field.Equals("organization", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Organization ids are mapped to sorted organization names in the same way.
                    var organizations = value.ToIntList(',', true);

                    var temp = GeminiApp.Cache().Organizations.FindAll(p => organizations.Contains(p.Id));

                    temp.Sort((x, y) => x.Name.CompareTo(y.Name));

                    var buffer = new StringBuilder();

                    temp.ForEach(g => buffer.AppendFormat("{0}, ", g.Name));

                    value = buffer.Length > 0 ? buffer.ToString(0, buffer.Length - 2) : value;
                }
                else if (rule.Field.StartsWith("cf_", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The text after "cf_" is matched to a custom field name with a case-sensitive
                    // comparison. On a match, the rule shows the field's screen label instead of
                    // its key.
                    var customField = customFields.Find(c => c.Name.Equals(rule.Field.Substring(3)));

                    if (customField != null)
                    {
                        field = customField.ScreenLabel;
                        // Only non-static lookups of types L, U, V, M and C are mapped. Each
                        // comma-separated key is looked up case-insensitively and replaced by its
                        // display value, and unknown keys are dropped. Other field types keep the
                        // raw value.
                        if (!customField.IsStaticLookup)
                        {
                            switch (customField.Type)
                            {
                                case "L":
                                case "U":
                                case "V":
                                case "M":
                                case "C":

                                    var data = GeminiApp.GeminiContext().CustomFields.LoadLookup(customField, null);

                                    StringBuilder buffer = new StringBuilder();

                                    foreach (var lookup in value.SplitIgnoreEmpty(','))
                                    {
                                        if (!lookup.IsEmpty())
                                        {
                                            var lookupTemp = data.Find(d => d.Key.Equals(lookup, StringComparison.InvariantCultureIgnoreCase));

                                            if (lookupTemp != null)
                                                buffer.AppendFormat("{0}, ", lookupTemp.Value);
                                        }
                                    }

                                    value = buffer.Length > 0 ? buffer.ToString(0, buffer.Length - 2) : value;
                                    break;
                            }
                        }
                    }
                }

                // Each rule becomes "field operator value", with the operator text passed through
                // FromCamel.
                RulesParameters.Add(string.Format("{0} {1} {2}", field, rule.Operator.FromCamel(), value));
            }


            // Adds one pair per cached custom field, skipping any key already in the list.
            foreach (var c in customFields)
            {
                var cfName = "cf_" + c.Name;

                var temp = CustomFields.Find(f => f.Key == cfName);

                if (temp == null)
                    CustomFields.Add(new Pair<string, string>(cfName, c.ScreenLabel));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Pairs of cf_-prefixed field key and screen label.
        /// </summary>
        public List<Pair<string, string>> CustomFields { get; set; }

        /// <summary>
        /// Readable text for each action, at the same index as in Actions.
        /// </summary>
        public List<string> ActionParameters { get; set; }

        /// <summary>
        /// Readable "field operator value" text for each rule, at the same index as in Rules.
        /// </summary>
        public List<string> RulesParameters { get; set; }

        /// <summary>
        /// Set to an empty string by the constructor.
        /// </summary>
        public string HiddenAction { get; set; }

        #endregion Properties
    }
}
