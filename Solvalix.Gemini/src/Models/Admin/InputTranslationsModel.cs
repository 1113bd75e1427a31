using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Gemini.Commons.Dto.System;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// The translation screen of GeneralTranslationModelBuilder: template, language and type pickers.
    /// </summary>
    public class InputTranslationsModel : TemplatesBaseModel
    {
        public SelectList Languages { get; set; }

        public MultiSelectList Types { get; set; }
    }

    /// <summary>
    /// The translation editor grid: the fields to translate, the chosen languages, and per key
    /// the (language code, content) pairs already stored.
    /// </summary>
    public class InputTranslationsDataModel
    {
        public IList<InputFieldTranslationModel> DataItems { get; set; }

        public IEnumerable<LanguageDto> Languages { get; set; }

        public Dictionary<string, List<PairBag<string, string>>> Details { get; set; }
    }

    /// <summary>
    /// One translatable text: the field it belongs to, its translation key and its own value.
    /// </summary>
    public class InputFieldTranslationModel
    {
        public string FieldName { get; set; }

        public string Key { get; set; }

        public string FieldValue { get; set; }
    }
}
