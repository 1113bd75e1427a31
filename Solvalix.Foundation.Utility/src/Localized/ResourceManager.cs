/*
 * Looks up localized strings from per-language XML files in a languages folder under the
 * application base directory. A lookup resolves the language, fetches or builds a cached table
 * that maps upper-cased names to text, and reads the key from it. A table is built from the
 * language's Resource.xml and then its Override.xml, so override entries replace base ones. When a
 * language's file fails to load, the default language's file is read instead. Tables are kept in
 * the ASP.NET runtime cache or in a static hashtable, depending on UseHttpCache at the time of
 * each call.
 */
using System.Xml;
using System.Collections;
using System.Web;
using System.IO;
using Solvalix.Foundation.Commons.Extensions;
using System;

namespace Solvalix.Foundation.Utility.Localized
{
    public class ResourceManager
    {
        /// <summary>
        /// Setters can change these defaults, but changing DefaultLanguageCode or UseHttpCache
        /// after tables are cached changes which cache entries later lookups find.
        /// </summary>
        static ResourceManager()
        {
            DefaultLanguageCode = "en-US";
            ResourceFolder = AppDomain.CurrentDomain.BaseDirectory + "languages";
            UseHttpCache = true;
        }

        /// <summary>
        /// Used only while UseHttpCache is false, and shared by every caller in the app domain.
        /// </summary>
        private static readonly IDictionary internalCache = new Hashtable();

        public static string DefaultLanguageCode { get; set; }
        public static string ResourceFolder { get; set; }
        public static bool UseHttpCache { get; set; }

        private static Hashtable Get(string languageCode)
        {
            string language = languageCode;

            if (string.IsNullOrEmpty(language))
            {
                language = DefaultLanguageCode;
            }

            return GetResourceTable(language);
        }

        private static Hashtable GetResourceTable(string languageCode)
        {
            Hashtable resource = new Hashtable();
            // The key carries both the requested and the default language, e.g.
            // Localization:fr-FR:en-US, because the default language's files serve as the fallback
            // when the requested ones fail to load.
            string cacheKey = string.Format("Localization:{0}:{1}", languageCode, DefaultLanguageCode);

            if (IsInCache(cacheKey))
            {
                resource = (Hashtable)GetFromCache(cacheKey);
            }
            else
            {
                LoadResource(resource, languageCode, cacheKey);
            }

            return resource;
        }

        /// <summary>
        /// If the default language's file also fails to load, the exception propagates to the
        /// caller.
        /// </summary>
        private static bool LoadResource(IDictionary resource, string languageCode, string cacheKey)
        {
            XmlDocument resourceXML = new XmlDocument();
            try
            {
                resourceXML.Load(GetResourceFilename(languageCode));

            }
            catch
            {
                resourceXML.Load(GetResourceFilename(DefaultLanguageCode));
            }

            foreach (XmlNode node in resourceXML.SelectSingleNode("Resource"))
            {
                // Comment nodes and nodes without attributes are skipped, and within the base file
                // the first node with a given name wins.
                if (node.NodeType != XmlNodeType.Comment && node.Attributes != null && !resource.Contains(node.Attributes["name"].Value.ToUpper()))
                {
                    resource[node.Attributes["name"].Value.ToUpper()] = node.InnerText;
                }
            }

            resourceXML = new XmlDocument();
            try
            {
                resourceXML.Load(GetResourceOverrideFilename(languageCode));
            }
            catch
            {
                resourceXML.Load(GetResourceOverrideFilename(DefaultLanguageCode));
            }

            foreach (XmlNode node in resourceXML.SelectSingleNode("Resource"))
            {
                // Override entries are assigned unconditionally, replacing any base value with the
                // same upper-cased name.
                if (node.NodeType != XmlNodeType.Comment)
                {
                    resource[node.Attributes["name"].Value.ToUpper()] = node.InnerText;
                }
            }
            // The table is cached as NotRemovable with no expiry, so it is not evicted under
            // memory pressure and later edits to the XML files are not seen.
            PutInCache(cacheKey, resource);
            return true;
        }

        /// <summary>
        /// Uses the same cache key as GetResourceTable, so it returns whatever table is already
        /// cached for that language pair. When nothing is cached and Override.xml is missing, it
        /// returns an empty table without caching it.
        /// </summary>
        private static Hashtable GetResourceOverrideTable(string languageCode)
        {
            string file = GetResourceOverrideFilename(languageCode);
            string cacheKey = string.Format("Localization:{0}:{1}", languageCode, DefaultLanguageCode);
            Hashtable resource = new Hashtable();

            if (IsInCache(cacheKey))
            {
                return (Hashtable)GetFromCache(cacheKey);
            }

            if (File.Exists(file))
            {
                LoadResourceOverride(resource, languageCode, cacheKey);
                return resource;
            }

            return new Hashtable();
        }

        private static bool LoadResourceOverride(IDictionary resource, string languageCode, string cacheKey)
        {
            XmlDocument resourceXML = new XmlDocument();
            try
            {
                resourceXML.Load(GetResourceOverrideFilename(languageCode));
            }
            catch
            {
                resourceXML.Load(GetResourceOverrideFilename(DefaultLanguageCode));
            }

            foreach (XmlNode node in resourceXML.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    resource[node.Attributes["name"].Value.ToUpper()] = node.InnerText;
                }
            }

            PutInCache(cacheKey, resource);

            // LoadResource adds base entries only for names not already present and then reapplies
            // the overrides, so override values still win.
            return LoadResource(resource, languageCode, cacheKey);
        }

        private static string GetResourceFilename(string languageCode)
        {
            // Example: with ResourceFolder C:\app\languages and code fr-FR, this yields
            // C:\app\languages\fr-FR\Resource.xml, because forward slashes are turned into
            // backslashes.
            return string.Format("{0}/{1}/Resource.xml", ResourceFolder, languageCode).Replace("/", "\\");
        }

        private static string GetResourceOverrideFilename(string languageCode)
        {
            return string.Format("{0}/{1}/Override.xml", ResourceFolder, languageCode).Replace("/", "\\");
        }

        private static void PutInCache(string key, IDictionary d)
        {
            if (UseHttpCache)
            {
                HttpRuntime.Cache.Insert(key, d, null,
                   System.Web.Caching.Cache.NoAbsoluteExpiration,
                   System.Web.Caching.Cache.NoSlidingExpiration,
                   System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }
            else
            {
                internalCache.Add(key, d);
            }
        }

        private static bool IsInCache(string key)
        {
            // Checks the store chosen by UseHttpCache at the moment of the call, not the store
            // that was used when the table was put in the cache.
            if (UseHttpCache) { if (HttpRuntime.Cache.Get(key) != null) { return true; } else { return false; }; }
            if (internalCache[key] != null) { return true; } else { return false; }; 

        }

        private static IDictionary GetFromCache(string key)
        {
            if (UseHttpCache) { return (IDictionary)HttpRuntime.Cache[key]; }

            return (IDictionary)internalCache[key];
         }

        public static string Colon
        {
            // Resolved through GetString in the default language, so a missing colon entry throws.
            get { return GetString("colon"); }
        }

        public static string GetString(string key)
        {
            // The key is upper-cased to match how names were stored, which makes lookups
            // case-insensitive. A null key throws from ToUpper.
            string value = Get(DefaultLanguageCode)[key.ToUpper()] as string;

            if (value.IsEmpty())
            {
                throw new ApplicationException(string.Format("Resource value not found for key: '{0}'", key));
            }

            return value;
        }

        public static string GetString(string key, string languageCode)
        {
            // An unknown key yields null from the hashtable. When IsEmpty reports the value empty,
            // an ApplicationException naming the key is thrown.
            string value = Get(languageCode)[key.ToUpper()] as string;

            if (value.IsEmpty())
            {
                throw new ApplicationException(string.Format("Resource value not found for key: '{0}'", key));
            }

            return value;
        }

        public static string GetResource(string resource)
        {
            return GetString(resource, DefaultLanguageCode);
        }

        public static string GetResourceL(string resource)
        {
            return GetString(resource, DefaultLanguageCode).ToLower();
        }

        public static string GetResourceU(string resource)
        {
            return GetString(resource, DefaultLanguageCode).ToUpper();
        }

        public static string GetResourceC(string resource)
        {
            // Appends the colon resource: if name maps to Name and colon maps to :, the result is
            // Name:.
            return string.Format("{0}{1}", GetString(resource, DefaultLanguageCode), Colon);
        }
    }
}
