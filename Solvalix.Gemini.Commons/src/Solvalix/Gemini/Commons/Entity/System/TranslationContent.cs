/*
 * Holds one translated text: the content under a key, for an entity type, in the language given by
 * LanguageId; validation accepts any values.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Commons.Entity.System
{
    public class TranslationContent : BaseEntity
    {
        public string Key { get; set; }
        public TranslatableEntities EntityType { get; set; }
        public string Content { get; set; }
        public int LanguageId { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

    }
}
