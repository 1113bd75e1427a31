/*
 * Models for the template taxonomy page. TemplateTaxonomyModel carries the per-key override
 * details that the taxonomy builder's GetTaxonomy fills, select lists of keys and languages, and
 * the chosen language and template. TaxonomyDetails is a plain holder of key, English, translation
 * and override strings.
 */
using System.Collections.Generic;
using System.Web.Mvc;

using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;

namespace Solvalix.Gemini.Models.Admin
{
    public class TaxonomyDetails
    {
        public string Key { get; set; }

        public string English { get; set; }

        public string Translation { get; set; }

        public string Overide { get; set; }

    }

    public class TemplateTaxonomyModel : TemplatesBaseModel
    {
        public Dictionary<string, TranslationDetails> Overrides { get; set; }
        public IEnumerable<SelectListItem> Keys { get; set; }
        public IEnumerable<SelectListItem> Languages { get; set; }
        public LanguageDto SelectedLanguage { get; set; }

        public Solvalix.Gemini.Commons.Entity.InstalledProjectTemplate SelectedTemplate { get; set; }
       
    }
}
