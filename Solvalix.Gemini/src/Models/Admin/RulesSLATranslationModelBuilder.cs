/*
 * Supplies translation rows for SLA rule text; the only translatable kind here is the veto-save
 * action message. Asking for any other entity kind throws. The type list gives that one kind in
 * the form FromCamel produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;

using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Action = Solvalix.Gemini.Commons.Entity.SLA.Action;

namespace Solvalix.Gemini.Models.Admin
{
    public class RulesSLATranslationModelBuilder : GeneralTranslationModelBuilder
    {
        public override IList<InputFieldTranslationModel> GetDataItems(TranslatableEntities entity)
        {
            switch (entity)
            {
                case TranslatableEntities.SLAVetoActionMessage:
                    return GetVetoMessageData();
                default:
                    // Only SLAVetoActionMessage is supported; other values throw with the value
                    // attached.
                    throw new ArgumentOutOfRangeException("entity", entity, null);
            }
        }

        public override IEnumerable<string> GetTranslatableTypes()
        {
            var translatableTypes = new[] { TranslatableEntities.SLAVetoActionMessage };
            return translatableTypes.Select(t => t.FromCamel());
        }

        private IList<InputFieldTranslationModel> GetVetoMessageData()
        {
            var rulesManager = new RulesActionsManager(Controller.IssueManager);

            var results = rulesManager.GetAll().Where(r => r.Actions.Any(a => a.Type == Action.ActionType.VetoSave));

            // Each rule with a veto-save action becomes one "Label" row, keyed by entity kind,
            // "label" and the rule id. Its value is the action's first parameter. Each matching
            // rule must have exactly one veto-save action, because Single throws on more.
            var matched = results.Select(e => new InputFieldTranslationModel { FieldName = "Label", Key = TranslationConstants.GetKey(TranslatableEntities.SLAVetoActionMessage, "label", e.Id), FieldValue = e.Actions.Single(a => a.Type == Action.ActionType.VetoSave).Parameters[0] });

            return matched.ToList();
        }
    }
}
