/*
 * Loads localized strings from XML files under the application's app_data folder and caches them
 * per culture and per template in static dictionaries shared by one singleton. A templated lookup
 * tries the template's culture folder first, then the template's default file, then the culture's
 * global resources. An id that is still not found comes back as an underscore followed by the
 * lowercased id. Each file is read on first use and read again only after Invalidate removes its
 * cache entry. Found values pass through WithOptions before they are returned.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Solvalix.Gemini.Business
{
	#region Class

    /// <summary>
    /// ResourceManager class.
    /// </summary>
    public class ResourceManager : IResourceManager
    {
		#region Fields

		/// <summary>
		/// One lock guards the singleton and all loads and removals for templates and global
		/// resources. Lookups in GetResource also read the dictionaries under the lock.
		/// </summary>
		private static object _sync = new object();
        /// <summary>
        /// Keys are either "template_culture_" from GetTemplateKey for culture-specific files, or
        /// the bare lowercased template name for the template's default file.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _templates;
        /// <summary>
        /// Keyed by lowercased culture; each value maps lowercased ids to text.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _global;
        /// <summary>
        /// Its folder is used when the requested culture's resource.xml cannot be loaded.
        /// </summary>
        private static string _defaultLanguageCode;
        private static string _globalResourceFolder;
        private static string _templatesFolder;
        /// <summary>
        /// Created once by Instance; the constructor below resets every static field, so it must
        /// not run a second time.
        /// </summary>
        private static ResourceManager _resourceManager;

		#endregion

		#region Constructor

		/// <summary>
		/// Prevents a default instance of the <see cref="ResourceManager"/> class from being created. 
		/// </summary>
		private ResourceManager()
        {
            _templates = new Dictionary<string, Dictionary<string, string>>();
            _global = new Dictionary<string, Dictionary<string, string>>();
            _defaultLanguageCode = "en-US";
            // The path is plain concatenation, so it relies on BaseDirectory ending with a
            // separator.
            _globalResourceFolder = AppDomain.CurrentDomain.BaseDirectory + @"app_data\languages";
            _templatesFolder = AppDomain.CurrentDomain.BaseDirectory + @"app_data\templates";
        }

		#endregion

		#region Methods

		#region Private Methods

		/// <summary>
		/// LoadGlobal method.
		/// </summary>
		private void LoadGlobal(string culture)
        {
            string path = string.Format("{0}\\{1}\\resource.xml", _globalResourceFolder, culture);
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the loader from fetching external entities or DTDs referenced
            // by the file.
            doc.XmlResolver = null;
            try
            {
                doc.Load(path);
            }
            catch
            {
                // Any load failure falls back to the default culture's file; if that fails too,
                // the exception leaves the method and nothing is cached.
                path = string.Format("{0}\\{1}\\resource.xml", _globalResourceFolder, _defaultLanguageCode);
                doc.Load(path);
            }
            Dictionary<string, string> root = new Dictionary<string, string>();
            // Reads the children of the root "Resource" element; every non-comment child needs an
            // "id" attribute.
            foreach (XmlNode node in doc.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    // Ids are compared in lowercase and the first occurrence wins, so "Save" and
                    // "save" keep only the earlier text.
                    if (!root.ContainsKey(node.Attributes["id"].Value.ToLower()))
                    {
                        root.Add(node.Attributes["id"].Value.ToLower(), node.InnerText);
                    };
                }
            }

            //global override file per culture, for the entire site
            path = string.Format("{0}\\{1}\\resource.override.xml", _globalResourceFolder, culture);
            // The override is looked up under the requested culture even when the base text came
            // from the default culture.
            if (!File.Exists(path))
            {
                // Fallback text is cached under the requested culture, so a culture with no file
                // of its own keeps serving en-US strings until it is invalidated.
                _global.Add(culture, root);
                return;
            }

            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            foreach (XmlNode node in doc.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    // Indexer assignment lets override entries replace base text or add new ids.
                    root[node.Attributes["id"].Value.ToLower()] = node.InnerText;
                }
            }

            // Add throws on an existing key; GetResource only calls this method after checking the
            // key under the lock.
            _global.Add(culture, root);
        }

		/// <summary>
		/// LoadTemplate method.
		/// </summary>
		private void LoadTemplate(string culture, string template, bool defaultCulture = true)
        {
            //key may not be culture
            string path = defaultCulture ? string.Format("{0}\\{1}\\resource.xml", _templatesFolder, template) : string.Format("{0}\\{1}\\{2}\\resource.xml", _templatesFolder, template, culture);
            // A missing file leaves _templates untouched, which is how GetResource detects that no
            // file exists.
            if (!File.Exists(path))
            {
                return;
            }

            if (defaultCulture)
            {
                culture = string.Empty;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            string templateKey = defaultCulture ? template : GetTemplateKey(template, culture, string.Empty);
            // Removing first keeps the Add at the end from throwing when a template is reloaded.
            if (_templates.ContainsKey(templateKey))
            {
                _templates.Remove(templateKey);
            }
            Dictionary<string, string> root = new Dictionary<string, string>();
            foreach (XmlNode node in doc.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    // Unlike the global loader, a duplicate id here throws from Add, and the
                    // template is left uncached.
                    root.Add(node.Attributes["id"].Value.ToLower(), node.InnerText);
                }
            }
            //check for override, IGNORE overrides on non default cultures
            path = string.Format("{0}\\{1}\\resource.override.xml", _templatesFolder, template);
            // Overrides are applied only to the default template file, never to culture folders.
            if (defaultCulture && File.Exists(path))
            {
                try
                {
                    doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(path);

                    foreach (XmlNode node in doc.SelectSingleNode("Resource"))
                    {
                        if (node.NodeType != XmlNodeType.Comment)
                        {
                            root[node.Attributes["id"].Value.ToLower()] = node.InnerText;
                        }
                    }
                }
                catch { }
            }
            _templates.Add(templateKey, root);
        }

		/// <summary>
		/// Gets the template key.
		/// </summary>
		private string GetTemplateKey(string template, string culture, string id)
        {
            // Example: ("Mail", "de-DE", null) gives "mail_de-de_", because a null argument
            // formats as empty; this matches the key LoadTemplate builds with string.Empty.
            return string.Format("{0}_{1}_{2}", template, culture, id).ToLower();
        }

		/// <summary>
		/// Withes the options.
		/// </summary>
		private string WithOptions(string value, Resourcing options)
        {
            if (options == Resourcing.None)
            {
                return value;
            }
            // Flags are applied in order, so Upper overrides Lower when both are set, and "Name"
            // with EllipsisEnd and ColonEnd becomes "Name...:".
            if ((options & Resourcing.Lower) != 0)
            {
                value = value.ToLower();
            }
            if ((options & Resourcing.Upper) != 0)
            {
                value = value.ToUpper();
            }
            if ((options & Resourcing.EllipsisEnd) != 0)
            {
                value = value + "...";
            }
            if ((options & Resourcing.ColonEnd) != 0)
            {
                value = value + ":";
            }

            return value;
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the resource.
		/// </summary>
		public string GetResource(string culture, string id, Resourcing options = Resourcing.None)
        {
            // A null culture or id throws here.
            culture = culture.ToLower();
            id = id.ToLower();

            Dictionary<string, string> document;
            lock (_sync)
            {
                // Loading and reading the cache happen under the lock. The dictionary used
                // afterwards is never changed once cached: Invalidate only removes it.
                if (!_global.ContainsKey(culture))
                {
                    LoadGlobal(culture);
                }
                _global.TryGetValue(culture, out document);
            }
            if (document == null)
            {
                // Example: a missing id "SaveButton" returns "_savebutton".
                return "_" + id;
            }
            if (!document.ContainsKey(id))
            {
                return "_" + id;
            }
            return WithOptions(document[id], options);
        }

		/// <summary>
		/// Gets the resource.
		/// </summary>
		public string GetResource(string template, string culture, string id, Resourcing options = Resourcing.None)
        {
            if (string.IsNullOrEmpty(template))
            {
                return GetResource(culture, id, options);
            }

            culture = culture.ToLower();
            id = id.ToLower();
            template = template.ToLower();
            // When no culture-specific file exists nothing is cached under this key, so the file
            // check runs again on each call.
            string templateKey = GetTemplateKey(template, culture, null);
            Dictionary<string, string> document;
            lock (_sync)
            {
                if (!_templates.ContainsKey(templateKey))
                {
                    LoadTemplate(culture, template, false);
                }
                if (!_templates.ContainsKey(templateKey))
                {
                    // Falls back to the template's default file, which is cached under the bare
                    // template name.
                    templateKey = template;
                    if (!_templates.ContainsKey(templateKey))
                    {
                        LoadTemplate(culture, template, true);
                    }
                }
                _templates.TryGetValue(templateKey, out document);
            }
            if (document == null)
            {
                // Neither template file exists, so the culture's global resources answer.
                return GetResource(culture, id, options);
            }

            string resourceKey = id;
            if (!document.ContainsKey(resourceKey))
            {
                //fallback to the global resources of the culture
                return GetResource(culture, id, options);
            }
            return WithOptions(document[resourceKey], options);
        }

		/// <summary>
		/// Invalidates the specified culture.
		/// </summary>
		public void Invalidate(string culture)
        {
            culture = culture.ToLower();
            lock (_sync)
            {
                // The next GetResource for this culture rereads its files.
                _global.Remove(culture);
            }
        }

		/// <summary>
		/// Invalidates the specified template.
		/// </summary>
		public void Invalidate(string template, string culture)
        {
            // A null culture clears only the default-file entry; culture-specific entries of the
            // same template stay cached.
            string templateKey = culture == null ? template.EnsureValue().ToLower() : GetTemplateKey(template, culture, null);
            lock (_sync)
            {
                _templates.Remove(templateKey);
            }
        }

		#endregion
	
		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static ResourceManager Instance
        {
            get
            {
                // Checked once without the lock for speed and again inside it, so only one thread
                // constructs the instance.
                if (_resourceManager != null)
                {
                    return _resourceManager;
                }
                lock (_sync)
                {
                    if (_resourceManager == null)
                    {
                        _resourceManager = new ResourceManager();
                    }
                }
                return _resourceManager;
            }
        }

		#endregion
	}

	#endregion
}
