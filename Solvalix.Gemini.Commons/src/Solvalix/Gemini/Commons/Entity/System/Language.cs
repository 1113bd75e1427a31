/*
 * Describes a language by language code, culture code and name, with a PreInstalled flag;
 * validation accepts any values.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Commons.Entity.System
{
    public class Language : BaseEntity
    {
        public string LanguageCode { get; set; }
        public string CultureCode { get; set; }
        public string Name { get; set; }
        public bool PreInstalled { get; set; }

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
