/*
 * Plain view models for translation admin screens: a record of texts for one key, a language with
 * those records by key, and a language list for selection.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto.System;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;

#pragma warning disable 1591

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// One translatable key, holding the English text, the current translation, the template
    /// default and the override.
    /// </summary>
    public class TranslationDetails
    {
        public string Key { get; set; }

        public string English { get; set; }

        public string Translation { get; set; }

        public string TemplateDefault { get; set; }

        public string Overide { get; set; }
    }

    public class LanguageTranslationModel
    {
        public Dictionary<string, TranslationDetails> Translations { get; set; }

        public LanguageDto LanguageDto { get; set; }
    }


    public class SystemTranslationsModel : BaseAdminModel
    {
        /// <summary>
        /// Items for a language dropdown, using the MVC SelectListItem type.
        /// </summary>
        public IEnumerable<SelectListItem> Languages { get; set; }
    }


    /// <summary>
    /// Declares no members of its own, so it carries only what BaseAdminModel provides.
    /// </summary>
    public class SystemLanguagesEditModel : BaseAdminModel
    {
    }
}
