/*
 * Abstract admin builder for translating entity text into several languages. GetModel fills
 * dropdowns with the project templates, the active languages and the type names a subclass
 * returns. Editor reads the chosen language ids and type from the request and asks the subclass
 * for that type's fields. It renders those fields next to the stored translations, grouped by key.
 * GetProperty and SaveProperty read or write a single translation: the request's "id" value is the
 * content key and the property argument is the language code.
 */
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Models.Admin
{
    public abstract class GeneralTranslationModelBuilder : BaseAdminModelBuilder
    {
        protected GeneralTranslationModelBuilder() { }

        /// <summary>
        /// Subclasses return the source fields for one translatable type; Editor drops any whose
        /// FieldValue is blank unless a translation already exists for its key.
        /// </summary>
        public abstract IList<InputFieldTranslationModel> GetDataItems(TranslatableEntities entity);

        /// <summary>
        /// Editor parses the posted Type back into TranslatableEntities after removing spaces, so
        /// each name here, once spaces are removed, must parse as an enum member.
        /// </summary>
        public abstract IEnumerable<string> GetTranslatableTypes();

        public override BaseAdminModel GetModel()
        {
            LanguageManager lm = new LanguageManager(Controller.IssueManager);

            InputTranslationsModel model = new InputTranslationsModel();

            var templates = Controller.GeminiContext.ProjectTemplates.GetAll();
            // The template whose Id matches GetTemplateId starts selected.
            model.Templates = new System.Web.Mvc.SelectList(templates, nameof(Solvalix.Gemini.Commons.Entity.InstalledProjectTemplate.Id),
                nameof(Solvalix.Gemini.Commons.Entity.InstalledProjectTemplate.Name), GetTemplateId());

            // The nested binding paths make each option's value the language's Entity.Id and its
            // text the Entity.Name; no option starts selected.
            model.Languages = new System.Web.Mvc.SelectList(lm.GetActive(), "Entity.Id", "Entity.Name", null);
            model.Types = new System.Web.Mvc.MultiSelectList(GetTranslatableTypes());

            return model;
        }

        private const string DEFAULT_PROPERTY = "default";

        public override string GetProperty(int id, string property)
        {
            // The translation key comes from the request, not from the id argument.
            var key = Controller.Request["id"];

            var tcManager = new TranslationContentManager(Controller.IssueManager);

            // SingleOrDefault throws if two records for this key share the language code; when
            // there is no record the method returns null.
            var record = tcManager.GetAllByKey(key)
                .SingleOrDefault(l => l.LanguageCode == property);

            if (record == null)
                return null;

            return record.Entity.Content;
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var key = Controller.Request["id"];

            var lm = new LanguageManager(Controller.IssueManager);
            // property carries a language code, and the resolved language's Entity.Id then filters
            // the stored content.
            var language = lm.Get(property);

            var tc = Controller.GeminiContext.TranslationContents.FindWhere(t => (
                    t.LanguageId == language.Entity.Id &&
                    t.Key == key)).SingleOrDefault(); ;

            var result = string.Empty;

            // Blank value with no record writes nothing and returns an empty string; non-blank
            // value with no record creates one, and that new record also enters the next block and
            // is updated with the same value.
            if (tc == null && !string.IsNullOrWhiteSpace(value))
            {
                tc = new TranslationContent()
                {
                    Key = key,
                    EntityType = TranslationConstants.GetEntityFromKey(key),
                    LanguageId = language.Entity.Id,
                    Content = value,
                };
                Controller.GeminiContext.TranslationContents.Create(tc);
                result = value;
            }

            if (tc != null)
            {
                // An existing record is deleted when the value is blank, so clearing a field
                // removes its translation instead of storing an empty string.
                if (string.IsNullOrWhiteSpace(value))
                {
                    Controller.GeminiContext.TranslationContents.Delete(tc);
                }
                else
                {
                    tc.Content = value;
                    Controller.GeminiContext.TranslationContents.Update(tc);
                    result = value;
                }
            }
            // The language is invalidated on every call, even when nothing was written.
            TranslationManager.Instance.Invalidate(language);

            return result;
        }

        public override string Editor()
        {
            // "Languages" is a comma-separated id list, e.g. "1,3" gives [1, 3].
            var languageIds = Controller.Request["Languages"].Split(',').ToList().ToList(l => l.ToInt());
            var type = (TranslatableEntities)Enum.Parse(typeof(TranslatableEntities), Controller.Request["Type"].Replace(" ", ""));

            var tcManager = new TranslationContentManager(Controller.IssueManager);
            var lm = new LanguageManager(Controller.IssueManager);

            InputTranslationsDataModel model = new InputTranslationsDataModel();

            model.DataItems = GetDataItems(type);
            
            // Only active languages among the requested ids are shown, while content below is
            // fetched for every requested id.
            var languages = lm.GetActive().Where(l => languageIds.Contains(l.Entity.Id));

            var items = new List<TranslationContentDto>();

            languageIds.ForEach(l => items.AddRange(tcManager.GetForAreaAndLanguage(type, l)));

            // only strings with values
            model.DataItems = model.DataItems.Where(di => !string.IsNullOrWhiteSpace(di.FieldValue) || items.Any(i => i.Entity.Key == di.Key)).ToList();

            model.Languages = languages;

            model.Details = new Dictionary<string, List<PairBag<string, string>>>();

            // Details gets one entry per key, listing language code and content pairs, e.g. two
            // languages with content for key K give two pairs under K.
            foreach (var t in items.GroupBy(t => t.Entity.Key))
            {
                var detail = t.Select(s => new PairBag<string, string>(s.LanguageCode, s.Entity.Content)).ToList();
                model.Details.Add(t.Key, detail);
            }

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Templates/Editors/InputTranslationEditor.cshtml", model);
        }
    }
}
