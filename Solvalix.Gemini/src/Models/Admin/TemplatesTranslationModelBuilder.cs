/*
 * Builds lists of translatable text entries for a project template, each entry pairing a display
 * field name, a translation key and the current text. GetDataItems dispatches on the requested
 * entity. GetTranslatableTypes advertises the entities that GetDataItems can serve. The template
 * id comes from GetTemplateId. The data comes from managers built on Controller.IssueManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Models.Admin
{
    public class TemplatesTranslationModelBuilder : GeneralTranslationModelBuilder
    {
        /// <summary>
        /// Only CustomFields is handled; any other value throws ArgumentOutOfRangeException naming
        /// the entity parameter and carrying the rejected value.
        /// </summary>
        public override IList<InputFieldTranslationModel> GetDataItems(TranslatableEntities entity)
        {
            switch (entity)
            {
                case TranslatableEntities.CustomFields:
                    return GetCustomFieldData();
                default:
                    throw new ArgumentOutOfRangeException("entity", entity, null);
            }
        }

        /// <summary>
        /// Must stay in step with the switch in GetDataItems: a type listed here but missing there
        /// would throw when its data is requested.
        /// </summary>
        public override IEnumerable<string> GetTranslatableTypes()
        {
            var translatableEntities = new[] {
                TranslatableEntities.CustomFields };

            return translatableEntities.Select(t => t.FromCamel());
        }

        private IList<InputFieldTranslationModel> GetPriorityFieldData()
        {
            var metaManager = new MetaManager(Controller.IssueManager);
            var priorityDtos = metaManager.PriorityGetAll(GetTemplateId());

            var issueStatusDtos = from s in priorityDtos
                                  select new InputFieldTranslationModel
                                  {
                                      FieldName = GetResource(ResourceKeys.Status),
                                      Key = TranslationConstants.GetKey(TranslatableEntities.Status, "label", s.Entity.Id),
                                      FieldValue = s.Entity.Label
                                  };

            return issueStatusDtos.ToList();
        }

        /// <summary>
        /// Produces two entries per status, one for its label and one for its comment text, told
        /// apart by the "label" or "comment" part of the key.
        /// </summary>
        private IList<InputFieldTranslationModel> GetStatusFieldData()
        {
            var metaManager = new MetaManager(Controller.IssueManager);
            var statusDtos = metaManager.StatusGetAll(GetTemplateId());

            var issueStatusDtos = from s in statusDtos
                                  select new InputFieldTranslationModel
                                  {
                                      // GetResource runs once per projected status, so the
                                      // template is fetched again for each entry.
                                      FieldName = GetResource(ResourceKeys.Status),
                                      Key = TranslationConstants.GetKey(TranslatableEntities.Status, "label", s.Entity.Id),
                                      FieldValue = s.Entity.Label
                                  };

            var commentStatusDtos = from s in statusDtos
                                    select new InputFieldTranslationModel
                                  {
                                      FieldName = GetResource(ResourceKeys.Comment),
                                      Key = TranslationConstants.GetKey(TranslatableEntities.Status, "comment", s.Entity.Id),
                                      FieldValue = s.Entity.Comment
                                  };
            // Union keeps label entries first and comment entries after them, and drops any
            // entries that compare equal under the model type's equality.
            return issueStatusDtos.Union(commentStatusDtos).ToList();
        }

        /// <summary>
        /// Produces three entries per custom field of the template, keyed by field id plus "label",
        /// "description" or "tooltip", holding the screen label, description and tooltip. For a
        /// template with two fields the result has up to six entries: both labels, then both
        /// descriptions, then both tooltips.
        /// </summary>
        private IList<InputFieldTranslationModel> GetCustomFieldData()
        {
            var metaManager = new CustomFieldManager(Controller.IssueManager);
            var customFieldDtos = metaManager.GetTemplateCustomFields(GetTemplateId());

            // These queries are deferred; each one walks customFieldDtos when the final ToList
            // runs, not at this point.
            var labelDtos = from e in customFieldDtos
                            select new InputFieldTranslationModel
                            {
                                FieldName = "Label",
                                Key = TranslationConstants.GetKey(TranslatableEntities.CustomFields, "label", e.Entity.Id),
                                FieldValue = e.Entity.ScreenLabel
                            };
            var descriptionDtos = from e in customFieldDtos
                                  select new InputFieldTranslationModel
                                  {
                                      FieldName = "Description",
                                      Key = TranslationConstants.GetKey(TranslatableEntities.CustomFields, "description", e.Entity.Id),
                                      FieldValue = e.Entity.ScreenDescription
                                  };

            var tooltipDtos = from e in customFieldDtos
                              select new InputFieldTranslationModel
                              {
                                  FieldName = "Tooltip",
                                  Key = TranslationConstants.GetKey(TranslatableEntities.CustomFields, "tooltip", e.Entity.Id),
                                  FieldValue = e.Entity.ScreenTooltip
                              };

            labelDtos = labelDtos.Union(descriptionDtos);

            // The order is set by the two Union calls: labels, then descriptions, then tooltips,
            // with equal entries dropped.
            return labelDtos.Union(tooltipDtos).ToList();
        }

        /// <summary>
        /// Resolves the resource text for the template's key in the current user's language,
        /// looking the template up on every call.
        /// </summary>
        private string GetResource(string resourceKey)
        {
            var template = Controller.ProjectTemplateManager.Get(GetTemplateId());
            return Business.ResourceManager.Instance.GetResource(template.TemplateKey, Controller.UserContext.User.Entity.Language, resourceKey);
        }
    }
}
