using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Solvalix.Foundation.Commons.Extensions;

using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Entity.ProjectTemplates;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Apps;
using System.IO;
using System.Xml;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Business;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Commons.Entity.System;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Edits template wording overrides stored in resource.xml files under
    /// app_data\templates\{template}, with one subfolder per language code.
    /// </summary>
    public class TemplatesTaxonomyModelBuilder : BaseAdminModelBuilder
    {
        //Retrieve a single taxonomy item, if not found returns empty string
        public override string GetProperty(int id, string property)
        {
            // The posted id carries key, template and optionally language id joined by
            // underscores, as "key_template" or "key_template_languageId".
            string code = Controller.Request["id"];

            LanguageManager languageManager = new LanguageManager(Controller.IssueManager);

            LanguageDto selectedLanguage = languageManager.Get(this.GetLanguageIdFromCode(code));

            //this is the user entered ID - eg: important
            string id2 = this.GetKeyFromCode(code);

            string template = this.GetTemplateFromCode(code);

            Dictionary<string, string> translation = LoadTaxonomy(template, selectedLanguage);

            // A key with no entry in the file gives an empty string rather than an error.
            if (!translation.ContainsKey(id2))
                return string.Empty;

            return translation[id2];
        }


        public override string SaveProperty(int id, string property, string value)
        {
            //Save a translation.  value is the value from the user.
            //Strip off the template and language to save it in the right language file.

            LanguageManager languageManager = new LanguageManager(Controller.IssueManager);

            string code = Controller.Request["id"];

            LanguageDto selectedLanguage = languageManager.Get(this.GetLanguageIdFromCode(code));

            string template = this.GetTemplateFromCode(code);

            string translationKey = this.GetKeyFromCode(code);

            // A language id of 0 or one that is not found leaves this null, so the value is
            // written to the template's default file.
            var someValue = selectedLanguage?.Code; 

            SaveTemplateTaxonomyValue(template, someValue, translationKey, value);

            return value;        
        }


        public override string DeleteMessage(int id)
        {
            string variantCode = Controller.Request["key"];

            string template = this.GetTemplateFromCode(variantCode);

            int languageId = this.GetLanguageIdFromCode(variantCode);

            string translationId = this.GetKeyFromCode(variantCode);

            // A positive language id means a language variant; otherwise the item belongs to the
            // template's default file.
            if (languageId > 0)
            {
                //Find the next language down from this (might not be en-US).
                //The language selected on the browser and the loaded language
                //are not necessarily the same - only loaded languges can be removed
                LanguageManager languageManager = new LanguageManager(Controller.IssueManager);

                LanguageDto selectedLanguage = languageManager.Get(languageId);

                return string.Format("If you remove item: '{0}'<br/>", HttpUtility.HtmlEncode(ResourceManager.Instance.GetResource(template, selectedLanguage.Code, translationId, Resourcing.TaxonomyNoOverride))) +
                       string.Format("from the '{0}' {1} template,<br/>'", HttpUtility.HtmlEncode(template), HttpUtility.HtmlEncode(selectedLanguage.Entity.Name)) +
                       string.Format("the language default ({0}) will be used instead.", HttpUtility.HtmlEncode(ResourceManager.Instance.GetResource(selectedLanguage.Code, translationId, Resourcing.TaxonomyNoOverride)));
            }
            else
            {
                return string.Format("If you remove item: '{0}'<br/>", HttpUtility.HtmlEncode(ResourceManager.Instance.GetResource(template, "default", translationId, Resourcing.TaxonomyNoOverride))) +
                       string.Format("from the '{0}' default template,<br/>'", HttpUtility.HtmlEncode(template)) +
                       "it will also be removed from all language variants (if used)";
            }
        }

        public override string DeleteAction(int id)
        {
            string code = Controller.Request["code"];

            int languageId = this.GetLanguageIdFromCode(code);

            string template = this.GetTemplateFromCode(code);

            string translationId = this.GetKeyFromCode(code);

            LanguageManager languageManager = new LanguageManager(Controller.IssueManager);

            LanguageDto selectedLanguage = languageManager.Get(languageId);

            //Save a blank value - this removes it from the resource file
            SaveTemplateTaxonomyValue(template, selectedLanguage?.Code, translationId, null);

            // Removing from the default file also removes the key from every language subfolder of
            // the template.
            if (selectedLanguage == null)
            {
                //If this is the default language, remove from all language variants if used
                IEnumerable<string> languages = GetLanguagesForTemplate(template);

                foreach (string languageCode in languages)
                    SaveTemplateTaxonomyValue(template, languageCode, translationId, null);
            }

            return "OK";
        }

        public override BaseAdminModel GetModel()
        {
            TemplateTaxonomyModel model = new TemplateTaxonomyModel();

            List<InstalledProjectTemplate> templates = Controller.GeminiContext.ProjectTemplates.GetAll();

            model.Templates = new SelectList(templates, "Id", "Name", GetTemplateId());

            //Get the list of keys used in translation
            Type translationType = typeof(ResourceKeys);

            // Every public field name of ResourceKeys is offered as a key that can be overridden.
            var availableKeys = translationType.GetFields().Select(p => p.Name).ToList();

            Dictionary<string, string> keyDictionary = new Dictionary<string, string>();

            string selectKeyText = Controller.GetResource(ResourceKeys.Select, Resourcing.TaxonomyNoOverride);                            

            // "0" stands for the placeholder choice shown first in the key list.
            keyDictionary.Add("0", selectKeyText);

            //now attach english text to the Id from the language so manager can see the default value
            availableKeys.ForEach(k => keyDictionary.Add(k, string.Format("{0} ({1})", k, Controller.GetResource(k, Resourcing.TaxonomyNoOverride))));

            //Load up languages
            List<LanguageDto> installed = new LanguageManager(Controller.IssueManager).GetInstalled();

            // The entry inserted first stands for the template's own default file; its id has no
            // value set here.
            installed.Insert(0, new LanguageDto(new Language() { Name = "Default Language" }));

            int selectedLanguageId = Controller.Request["language"] != null ? Controller.Request["language"].ToInt() : 0;

            model.Languages = new SelectList(installed, "Entity.Id", "Entity.Name", selectedLanguageId);
           
            model.SelectedTemplate = Controller.GeminiContext.ProjectTemplates.Get(GetTemplateId());

            model.SelectedLanguage = new LanguageManager(Controller.IssueManager).Get(selectedLanguageId);

            // An unknown language id leaves SelectedLanguage null, so only the template defaults
            // are loaded.
            model.Overrides = GetTaxonomy(model.SelectedTemplate.TemplateKey, model.SelectedLanguage);

            //remove overrides from keys to avoid duplication
            foreach (string key in model.Overrides.Keys)
            {
                keyDictionary.Remove(key);
            }

            //so it stays selected after saving
            model.Keys = new SelectList(keyDictionary, "Key", "Value", selectKeyText);

            return model;
        }

        /// <summary>
        /// Handle page actions like add association, and delete action
        /// </summary>
        public override object SaveData()
        {
            LanguageManager languageManager = new LanguageManager(Controller.IssueManager);

            string action = Controller.Request["action"];

            switch (action)
            {
                // Adds a key to the template's default file, prefilled with the en-US text in
                // brackets so it shows as not yet translated.
                case "add-key":
                    {
                        string key = Controller.Request["key"];

                        InstalledProjectTemplate template = Controller.GeminiContext.ProjectTemplates.Get(GetTemplateId());

                        //save a default value
                        //If there's a template specific default, use it otherwise use fall back to the core default
                        SaveTemplateTaxonomyValue(template.TemplateKey, null, key, string.Format("[{0}]", ResourceManager.Instance.GetResource(template.TemplateKey, "en-US", key, Resourcing.TaxonomyNoOverride)));

                        return "OK";
                    }            
            }//end switch

            // Any action other than "add-key" does nothing and returns "Other".
            return "Other";
        }//end save data


        /// <summary>
        /// Save a taxonomy item to the correct language file based on language id and template
        /// </summary>
        private void SaveTemplateTaxonomyValue(string template, string languageCode, string translationKey, string value)
        {
            //add a default adhoc field
            XmlDocument resourceDoc = new XmlDocument();
            
            // A null or blank language code targets the template's default file; otherwise its
            // language subfolder.
            string path = string.Format("{0}app_data\\templates\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, template);

            if (!string.IsNullOrWhiteSpace(languageCode))
                path = path + languageCode + "\\";

            // Throws when the template name would lead the path outside a folder below
            // app_data\templates.
            path = EnsureTemplatePath(template, path + "resource.xml");

            //If it doesn't exist, create it
            if (!File.Exists(path))
            {
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw.WriteLine("<Resource>");
                    sw.WriteLine("</Resource>");
                    sw.Close();
                }
            }

            resourceDoc.Load(path);

            XmlNode keyNode = null;

            // Only the first item whose id matches the key is updated or removed.
            foreach (XmlNode itemNode in resourceDoc.SelectNodes("Resource/item"))
            {
                XmlAttribute idAttribute = itemNode.Attributes?["id"];

                if (idAttribute != null && idAttribute.Value == translationKey)
                {
                    keyNode = itemNode;
                    break;
                }
            }

            if (keyNode != null)
            {
                // A null or blank value removes the item instead of storing blank text.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (resourceDoc.DocumentElement != null) resourceDoc.DocumentElement.RemoveChild(keyNode);
                }
                else
                    keyNode.InnerText = value;

                resourceDoc.Save(path);

                // The cached resources for this template and language are invalidated after each
                // write so the new wording is used.
                ResourceManager.Instance.Invalidate(template, languageCode);

                return;
            }

            //If the value is blank and there's no node in the file, we don't need to do anything
            if (!string.IsNullOrWhiteSpace(value))
            {
                XmlNode newItem = resourceDoc.CreateNode(XmlNodeType.Element, "item", null);

                XmlAttribute theAttribute = resourceDoc.CreateAttribute("id");

                theAttribute.Value = translationKey;

                if (newItem.Attributes != null) newItem.Attributes.Append(theAttribute);

                newItem.InnerText = value;

                if (resourceDoc.DocumentElement != null) resourceDoc.DocumentElement.AppendChild(newItem);

                resourceDoc.Save(path);

                ResourceManager.Instance.Invalidate(template, languageCode);
            }            
        }

        private IEnumerable<string> GetLanguagesForTemplate(string template)
        {
            string path = EnsureTemplatePath(template, string.Format("{0}app_data\\templates\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, template));

            // Every subfolder name of the template is treated as a language code.
            return Directory.GetDirectories(path).Select(d => new DirectoryInfo(d).Name);
        }

        /// <summary>
        /// Makes sure a path built from a template name stays inside a template folder below app_data\templates
        /// </summary>
        private static string EnsureTemplatePath(string template, string path)
        {
            // Root with exactly one trailing separator, so a sibling folder that only shares the
            // prefix does not pass the check.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "templates")).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(path);

            // The root itself is rejected too, so an empty template name cannot point at
            // app_data\templates.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= root.Length)
                throw new ArgumentException(string.Format("Invalid template for taxonomy - {0}", template), "template");

            return path;
        }


        /// <summary>
        /// Default Id's like "0", "jump_to", "0_1_1"
        /// Don't contain template text, but overrides do
        /// </summary>
        private string GetTemplateFromCode(string id)
        {
            if (id.IndexOf("_", StringComparison.Ordinal) == -1)
                throw new ArgumentException(string.Format("Invalid Id Code for taxonomy - {0}", id), "id");

            string[] parts = id.Split(new [] {'_'});

            return parts[1];
        }


        /// <summary>
        /// Default Id's like "0", "jump_to", "0_1_1"
        /// Don't contain template text, but overrides do
        /// </summary>
        private string GetKeyFromCode(string id)
        {           
            if(id.IndexOf("_", StringComparison.Ordinal) == -1)
                throw new ArgumentException(string.Format("Invalid Id Code for taxonomy - {0}", id), "id");

             string[] parts = id.Split(new [] {'_'});

            return parts[0];
        }
        
        /// <summary>
        /// Get a language id from item you're working with
        /// Id's like "0", "jump_to", "0_1_1"
        /// Base template is "default", overrides are "0_1_1"
        /// language id is the is the last digit
        /// </summary>
        private int GetLanguageIdFromCode(string id)
        {
            //Count the parts
            int parts = id.Count(f => f == '_');

            if (parts == 0 || parts > 2)
                throw new ArgumentException(string.Format("Invalid id for Translation - {0}", id), "id");

             if (parts == 1)
                 return 0;

            string[] idParts = id.Split(new [] {'_'});

            return idParts[2].ToInt();
        }


        /// <summary>
        /// Load taxonomy with language overrides (versus template defaults)
        /// If language is blank user is either viewing all templates, or only the template defaults (when language id is 0)
        /// </summary>
        public Dictionary<string, TranslationDetails> GetTaxonomy(string template, LanguageDto language)
        {
            //we're either loading the language - or the language default - base is always the template's default
            Dictionary<string, string> templateDefaults = LoadTaxonomy(template, null);

            //start with the defaults and override
            //with language specifics
            Dictionary<string, string> languageDefaults = new Dictionary<string, string>();

            //Override any defaults from the template with language variants
            if (language != null)
            {
                languageDefaults = LoadTaxonomy(template, language);

                //If we couldn't load this particular language, it might not exist - at install template should just copy the resource file for language too
                if (languageDefaults == null)
                {
                    LocalizationHelper.InstallLanguageTemplate(template, language);
                    //Now load again, should work
                    languageDefaults = LoadTaxonomy(template, language);                                
                }
            }

            Dictionary<string, TranslationDetails> returnSet = new Dictionary<string, TranslationDetails>();
            string translation;
            foreach (var kvp in templateDefaults)
            {
                // Overide stays null for keys the language file does not override.
                languageDefaults.TryGetValue(kvp.Key, out translation);

                returnSet.Add(kvp.Key, new TranslationDetails
                    {
                        Key = kvp.Key,
                        English = ResourceManager.Instance.GetResource("en-US", kvp.Key, Resourcing.TaxonomyNoOverride),
                        Translation = language != null ? ResourceManager.Instance.GetResource(language.Code, kvp.Key, Resourcing.TaxonomyNoOverride) : null,
                        TemplateDefault = kvp.Value,
                        Overide = translation
                    });
            }

            return returnSet;    
        }//end get taxonomy

        /// <summary>
        /// Load a template, or a language version of it from disk - doesn't not do caching or language fall back
        /// </summary>
        public Dictionary<string, string> LoadTaxonomy(string template, LanguageDto language)
        {
            XmlDocument document = new XmlDocument();
            
            string path = EnsureTemplatePath(template, string.Format("{0}\\app_data\\templates\\{1}\\", AppDomain.CurrentDomain.BaseDirectory, template));

            //Language versions of the template (if any), are kept in /code e.g. /app_data/templates/default/en-US/resource.xml
            if (language != null)
            {
                path = EnsureTemplatePath(template, path + language.Code + "\\");

                // Creates the language folder first, so a missing language file is installed
                // rather than raising the missing-directory error.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }

            string resource = path + "resource.xml";

            if (!File.Exists(resource))
            {
                if (Directory.Exists(path))
                {
                    if (language != null)
                        LocalizationHelper.InstallLanguageTemplate(template, language);
                    else
                        LocalizationHelper.InstallTaxonomyTemplate(template);
                    //Return an empty set
                    return new Dictionary<string, string>();
                }

                throw new Exception(string.Format("Loading template {0} encounted an error because the template directory did not exist", template));
            }

            document.Load(resource);

            Dictionary<string, string> items = new Dictionary<string, string>();

            if (document.DocumentElement != null)
            {
                XmlNodeList nodes = document.DocumentElement.ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    // Every non-comment child must carry an id attribute; a duplicate id throws
                    // when added to the dictionary.
                    if (node.NodeType != XmlNodeType.Comment)
                    {
                        XmlAttribute attribute = node.Attributes["id"];

                        string value = node.InnerText;

                        items.Add(attribute.Value, value);
                    }
                }

                return items;
            }
            else
                throw new FileLoadException("Corrupt resource file for template: " + template);
        }//end load items
    }
}
