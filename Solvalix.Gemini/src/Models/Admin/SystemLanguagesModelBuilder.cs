/*
 * Lists languages for the admin screen and saves single-property edits to one language.
 * SaveProperty loads the language from the context, applies the value, and updates it through
 * LanguageManager. It then invalidates the cache entry for the saved language and returns the text
 * the screen shows for the edited property.
 */
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemLanguagesModel : BaseAdminModel
    {
        public System.Collections.Generic.List<LanguageDto> Languages { get; set; }

    }

    public class SystemLanguagesModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            var model = new SystemLanguagesModel();

            model.Languages = new LanguageManager(Controller.IssueManager).GetAll();

            return model;
        }

        protected string GetValue(Language entity, string property)
        {
            return base.GetValue(entity, property);
        }

        public override string GetProperty(int id, string property)
        {
            var entity = Controller.GeminiContext.Languages.Get(id);

            return base.GetValue(entity, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            var entity = Controller.GeminiContext.Languages.Get(id);

            SetValue(entity, property, value);

            var savedEntity = new LanguageManager(Controller.IssueManager).Update(entity);

            Controller.Cache.Languages.Invalidate(savedEntity.Entity);

            // Activating a language that is not pre-installed runs InstallLanguage on the saved
            // language on every such save. The return here is "Active" or an empty string rather
            // than the stored value.
            if (property == "Active")
            {
                if (!entity.PreInstalled)
                {
                    if (entity.Active)
                    {
                        LocalizationHelper.InstallLanguage(savedEntity);
                    }
                }

                if (!entity.Active)
                {
                    return "";
                }

                return "Active";
            }

            // Any other property is read back from the entity after SetValue, which echoes the
            // value now held.
            return GetValue(entity, property);
        }
    }
}
