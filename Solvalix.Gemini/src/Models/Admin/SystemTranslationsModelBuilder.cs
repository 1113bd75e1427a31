/*
 * Admin editor for interface translations kept as XML under app_data\languages\<lower-cased code>,
 * in resource.xml and, for pre-installed languages, resource.override.xml. GetModel offers the
 * installed languages. SaveData's load-language action renders a table built by GetTranslation,
 * which lines up each en-US key with the chosen language's value and its override. GetProperty and
 * SaveProperty edit one key: the language id comes from the property name and the key from the
 * request's id field. Saves go through SaveLanguageValue, which invalidates the ResourceManager
 * cache for that language.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Business;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Xml;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemTranslationsModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            SystemTranslationsModel model = new SystemTranslationsModel();

            List<LanguageDto> languages = new Infrastructure.Managers.LanguageManager(Controller.IssueManager).GetInstalled();

            // The placeholder sets only Name; its option value comes from a Language with no Id
            // assigned.
            languages.Insert(0, new LanguageDto(new Commons.Entity.System.Language() { Name = "--Select--" }));

            model.Languages = new SelectList(languages, "Entity.Id", "Entity.Name");

            return model;
        }

        public override object SaveData()
        {
            Infrastructure.Managers.LanguageManager manager = new Infrastructure.Managers.LanguageManager(Controller.IssueManager);

            string action = Controller.Request["action"];

            // Only load-language is handled; any other action falls through and returns the text
            // "Other".
            switch (action)
            {
                case "load-language":

                    {
                        string id = Controller.Request["language"];

                        LanguageDto language = manager.Get(id.ToInt());

                        LanguageTranslationModel model = new LanguageTranslationModel()
                                                             {
                                                                 LanguageDto = language,
                                                                 Translations = GetTranslation(language.Code)
                                                             };

                        String html = BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/translation-table.cshtml", model);

                        return html;
                    }
            }

            return "Other";
        }

        public override string GetProperty(int id, string property)
        {
            Infrastructure.Managers.LanguageManager manager = new Infrastructure.Managers.LanguageManager(Controller.IssueManager);

            LanguageDto language = manager.Get(GetLanguageIdFromProperty(property));

            string translationKey = Controller.Request["id"];

            // Pre-installed languages read their override file; all others read their main file.
            Dictionary<string, string> translation = LoadLanguage(language.Code, language.PreInstalled);

            // A pre-installed language with no override file yet gives an empty string, while a
            // missing main file for any other language gives null.
            if (translation == null && language.PreInstalled)
            {
                return String.Empty;
            }

            // Keys are unique in the dictionary, so SingleOrDefault finds at most one pair. A
            // missing key gives a default pair whose Value is null, so null is returned rather
            // than an error.
            KeyValuePair<string, string>? trans = translation == null ? (KeyValuePair<string, string>?)null : translation.SingleOrDefault(s => s.Key == translationKey);

            return trans == null ? null : trans.Value.Value;
        }

        public override string SaveProperty(int id, string property, string value)
        {
            Infrastructure.Managers.LanguageManager manager = new Infrastructure.Managers.LanguageManager(Controller.IssueManager);

            LanguageDto language = manager.Get(GetLanguageIdFromProperty(property));

            string translationKey = Controller.Request["id"];

            SaveLanguageValue(language, translationKey, value);

            // The posted value is echoed back as the text to display.
            return value;
        }

        private void SaveLanguageValue(LanguageDto language, string translationKey, string value)
        {
            XmlDocument xmlDocument = new XmlDocument();

            // The override file name is used only for pre-installed languages, so shipped
            // translations are never rewritten.
            // The folder is the lower-cased code, as ResourceManager reads it (en-us)
            String file = AppDomain.CurrentDomain.BaseDirectory + @"\app_data\languages\" + language.Code.ToLower() + @"\resource." + (language.PreInstalled ? "override.xml" : "xml");

            // A pre-installed language gets an empty Resource document created on its first save;
            // any other language must already have its main file.
            if (!File.Exists(file))
            {
                if (!language.PreInstalled)
                {
                    throw new FileNotFoundException(string.Format("Unable to find translation file for {0}", language.Code));
                }

                using (StreamWriter sw = File.CreateText(file))
                {
                    sw.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                    sw.WriteLine(@"<Resource>");
                    sw.WriteLine(@"</Resource>");
                    sw.Close();
                }
            }

            xmlDocument.Load(file);

            XmlNode node = null;

            // Only the first item whose id attribute matches the key is changed.
            foreach (XmlNode item in xmlDocument.SelectNodes("Resource/item"))
            {
                XmlAttribute itemId = item.Attributes != null ? item.Attributes["id"] : null;

                if (itemId != null && itemId.Value == translationKey)
                {
                    node = item;
                    break;
                }
            }

            if (node != null)
            {
                // Clearing an override removes its item, so the shipped translation shows again;
                // for a language that is not pre-installed, a blank value is written as the item's
                // text instead.
                if (String.IsNullOrWhiteSpace(value) && language.PreInstalled)
                {
                    node.ParentNode.RemoveChild(node);
                }
                else if (value != null)
                {
                    node.InnerText = value;
                }

                xmlDocument.Save(file);
            }
            else if (!String.IsNullOrWhiteSpace(value))
            {
                // A new item is added only for a non-blank value, so clearing a key that has no
                // item leaves the file unsaved.
                XmlNode newItem = xmlDocument.CreateNode(XmlNodeType.Element, "item", null); //"Creating the XML Node named item

                XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("id"); //Creating the new attribut

                xmlAttribute.Value = translationKey;

                if (newItem.Attributes != null) newItem.Attributes.Append(xmlAttribute);

                newItem.InnerText = value;

                if (xmlDocument.DocumentElement != null) xmlDocument.DocumentElement.AppendChild(newItem);

                xmlDocument.Save(file);
            }

            // The cached resources for this code are invalidated on every call, including when the
            // file was left unchanged.
            ResourceManager.Instance.Invalidate(language.Code);
        }

        private int GetLanguageIdFromProperty(string property)
        {
            // Example: "translation_12" splits into "translation" and "12" and gives 12; a name
            // without an underscore throws ArgumentException.
            if (property.IndexOf("_", StringComparison.Ordinal) == -1)
            {
                throw new ArgumentException(string.Format("Invalid Property Code for Translation - {0}", property), "property");
            }

            string[] props = property.Split('_');

            return props[1].ToInt();
        }

        /// <summary>
        /// Rows exist only for keys in the en-US file, so keys found only in the selected language
        /// are left out. Both main files must exist, since their results are used without a null
        /// check.
        /// </summary>
        public Dictionary<string, TranslationDetails> GetTranslation(string code)
        {
            Dictionary<string, string> defaultLanguage = LoadLanguage("en-US");
            Dictionary<string, string> translation = LoadLanguage(code);
            Dictionary<string, string> ovveride = LoadLanguage(code, true);

            Dictionary<string, TranslationDetails> result = new Dictionary<string, TranslationDetails>();

            foreach (KeyValuePair<string, string> defaultValue in defaultLanguage)
            {
                string transValue;

                // A key missing from the translation leaves Translation null.
                translation.TryGetValue(defaultValue.Key, out transValue);

                string overrideValue;

                // With no override file every row gets an empty string, while an override file
                // that lacks the key gives null.
                if (ovveride == null)
                {
                    overrideValue = "";
                }
                else
                {
                    ovveride.TryGetValue(defaultValue.Key, out overrideValue);
                }

                result.Add(defaultValue.Key, new TranslationDetails()
                                                 {
                                                     Key = defaultValue.Key,
                                                     English = defaultValue.Value,
                                                     Translation = transValue,
                                                     Overide = overrideValue
                                                 });
            }

            return result;
        }

        /// <summary>
        /// Returns null when the file is missing or has no root element. Otherwise each non-comment
        /// child of the root becomes an entry keyed by its id attribute, whatever its element name.
        /// Each such child therefore needs an id, and ids must be unique, because Dictionary.Add
        /// throws on a duplicate.
        /// </summary>
        public Dictionary<string, string> LoadLanguage(string code, bool loadOverride = false)
        {
            XmlDocument doc = new XmlDocument();

            // The folder is the lower-cased code, as ResourceManager reads it (en-us)
            String file = AppDomain.CurrentDomain.BaseDirectory + @"\app_data\languages\" + code.ToLower() + @"\resource." + (loadOverride ? "override.xml" : "xml");

            if (!File.Exists(file))
            {
                return null;
            }

            doc.Load(file);

            Dictionary<string, string> result = new Dictionary<string, string>();

            if (doc.DocumentElement != null)
            {
                XmlNodeList nodes = doc.DocumentElement.ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    if (node.NodeType != XmlNodeType.Comment)
                    {
                        XmlAttribute id = node.Attributes["id"];

                        string value = node.InnerText;

                        result.Add(id.Value, value);
                    }
                }

                return result;
            }

            return null;
        }
    }
}
