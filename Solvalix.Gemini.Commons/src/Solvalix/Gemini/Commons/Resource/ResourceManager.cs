/*
 * Looks up localized strings by key from per-culture XML files and caches each culture's merged
 * table. A lookup picks a culture: UserCultureName when set, otherwise DefaultCultureName.
 * GetResourceTable then merges an optional Override.xml with the base Resource.xml, with override
 * entries taking precedence, and stores the result under a key built from that culture and
 * CurrentCultureName. All settings and the in-process cache are static, so every caller in the
 * AppDomain shares them. A table that is already cached is reused without rereading files, so
 * paths should be set before the first lookup. The raw XML of either file can also be fetched as a
 * string.
 */
namespace SolvaLix.Gemini.Commons.Resource
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Web.Caching;
    using System.Xml;

    public sealed class ResourceManager
    {
        /// <summary>
        /// In-process store used when UseHttpCache is false. It is a plain static Hashtable shared
        /// by all threads and keyed the same way as the HTTP cache entries.
        /// </summary>
        private static readonly IDictionary internalCache = new Hashtable();
        /// <summary>
        /// Selects the store that PutInCache, IsInCache and GetFromCache use. Switching it after
        /// tables are cached makes lookups miss those entries, so the tables are read from disk
        /// again.
        /// </summary>
        private static bool m_UseHttpCache = true;
        private static string m_UserCultureName;
        /// <summary>
        /// Both culture names start as the culture of the thread that first touches this class,
        /// captured once by the static initializer.
        /// </summary>
        private static string m_CurrentCultureName = Thread.CurrentThread.CurrentCulture.Name;
        private static string m_DefaultCultureName = Thread.CurrentThread.CurrentCulture.Name;
        /// <summary>
        /// Root folder holding one subfolder per culture, each with a Resource.xml. The override
        /// root defaults to the same folder.
        /// </summary>
        private static string m_LanguageFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "language";
        private static string m_overrideLanguagePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "language";

        public static string UserCultureName
        {
            get => m_UserCultureName;
            set => m_UserCultureName = value;
        }

        public static string CurrentCultureName
        {
            get => m_CurrentCultureName;
            set => m_CurrentCultureName = value;
        }

        public static string DefaultCultureName
        {
            get => m_DefaultCultureName;
            set => m_DefaultCultureName = value;
        }

        public static string LanguageFilePath
        {
            get => m_LanguageFilePath;
            set => m_LanguageFilePath = value;
        }

        public static bool UseHttpCache
        {
            get => m_UseHttpCache;
            set => m_UseHttpCache = value;
        }

        /// <summary>
        /// Throws ApplicationException, like GetString, when the current culture's table has no
        /// "colon" entry.
        /// </summary>
        public static string Colon => GetString("colon");

        public static string OverrideLanguagePath
        {
            get => m_overrideLanguagePath;
            set => m_overrideLanguagePath = value;
        }

        /// <summary>
        /// A null or empty UserCultureName falls back to DefaultCultureName, so a per-user choice
        /// can be cleared by setting it to null or "" without touching the default.
        /// </summary>
        private static string GetCulture()
        {
            if ((UserCultureName != null) && (UserCultureName.Length != 0))
            {
                return UserCultureName;
            }

            return DefaultCultureName;
        }

        private static Hashtable GetResource() => GetResourceTable(GetCulture());

        /// <summary>
        /// A null or empty explicit code means DefaultCultureName, never the user culture.
        /// </summary>
        private static Hashtable GetResource(string languageCode)
        {
            var strLang = languageCode;

            if ((strLang == null) || (strLang.Length == 0))
            {
                strLang = DefaultCultureName;
            }

            return GetResourceTable(strLang);
        }

        /// <summary>
        /// The override step runs first and may itself load, merge and cache the full table under
        /// the same key, in which case the cache check below hits and returns that merged table.
        /// Otherwise htResource is an empty table, and LoadResource fills it from the base file.
        /// </summary>
        private static Hashtable GetResourceTable(string strLang)
        {
            var htResource = GetOverrideResourceTable(strLang);
            // For example, strLang "fr-FR" with CurrentCultureName "en-US" gives
            // "Localization:fr-FR:en-US". The same language under another CurrentCultureName is
            // therefore loaded and cached separately.
            var strCacheKey = $"Localization:{strLang}:{CurrentCultureName}";
            if (IsInCache(strCacheKey))
            {
                htResource = (Hashtable)GetFromCache(strCacheKey);
            }
            else
            {
                LoadResource(htResource, strLang, strCacheKey);
            }

            return htResource;
        }

        /// <summary>
        /// Merges base entries into htResource, caches it and always returns true. A load failure
        /// reaches the caller as an exception rather than as false.
        /// </summary>
        private static bool LoadResource(IDictionary htResource, string strCulture, string strCacheKey)
        {
            var strLanguageFile = $"{LanguageFilePath}/{strCulture}/Resource.xml";
            strLanguageFile = strLanguageFile.Replace("/", "\\");
            var xml = new XmlDocument();
            try
            {
                xml.Load(strLanguageFile);
            }
            catch
            {
                strLanguageFile = $"{LanguageFilePath}/{"en-GB"}/Resource.xml";
                strLanguageFile = strLanguageFile.Replace("/", "\\");
                xml.Load(strLanguageFile);
            }

            // Reads the children of the root Resource element. Each non-comment child must carry a
            // name attribute, which becomes the key, and its inner text becomes the value. Keys
            // already present are kept, so override entries and earlier duplicates win. For
            // example, override greeting=Hi plus base greeting=Hello and title=Home gives
            // greeting=Hi and title=Home.
            foreach (XmlNode node in xml.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    if (!htResource.Contains(node.Attributes["name"].Value))
                    {
                        htResource[node.Attributes["name"].Value] = node.InnerText;
                    }
                }
            }

            PutInCache(strCacheKey, htResource, strLanguageFile);
            return true;
        }

        /// <summary>
        /// Unlike LoadResource, this checks that the file exists first, falls back to
        /// DefaultCultureName rather than en-GB, and caches nothing. Load throws if the default
        /// culture's file is also missing.
        /// </summary>
        private static XmlDocument LoadResourceXML(string strCulture)
        {
            var xml = new XmlDocument();
            var strLanguageFile = $"{LanguageFilePath}/{strCulture}/Resource.xml";
            strLanguageFile = strLanguageFile.Replace("/", "\\");
            if (File.Exists(strLanguageFile))
            {
                xml.Load(strLanguageFile);
            }
            else
            {
                strLanguageFile = $"{LanguageFilePath}/{DefaultCultureName}/Resource.xml";
                strLanguageFile = strLanguageFile.Replace("/", "\\");
                xml.Load(strLanguageFile);
            }

            return xml;
        }

        /// <summary>
        /// Returns an empty table when the culture has no Override.xml, leaving the base load to
        /// the caller. When the file exists and nothing is cached yet, LoadOverrideResource builds
        /// and caches the complete merged table, not just the overrides.
        /// </summary>
        private static Hashtable GetOverrideResourceTable(string strLang)
        {
            var strOverrideFile = $"{OverrideLanguagePath}/{strLang}/Override.xml";
            if (File.Exists(strOverrideFile))
            {
                var strCacheKey = $"Localization:{strLang}:{CurrentCultureName}";
                var htResource = new Hashtable();
                if (IsInCache(strCacheKey))
                {
                    htResource = (Hashtable)GetFromCache(strCacheKey);
                }
                else
                {
                    LoadOverrideResource(htResource, strLang, strCacheKey);
                }

                return htResource;
            }
            else
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// Override entries are written unconditionally, so a later duplicate name in Override.xml
        /// replaces an earlier one. LoadResource then merges in the base file, filling only keys
        /// that are still missing, and does the caching.
        /// </summary>
        private static bool LoadOverrideResource(IDictionary htResource, string strCulture, string strCacheKey)
        {
            var strOverrideFile = $"{OverrideLanguagePath}/{strCulture}/Override.xml";
            strOverrideFile = strOverrideFile.Replace("/", "\\");
            var xml = new XmlDocument();
            try
            {
                xml.Load(strOverrideFile);
            }
            catch
            {
                strOverrideFile = $"{LanguageFilePath}/{"en-GB"}/Override.xml";
                strOverrideFile = strOverrideFile.Replace("/", "\\");
                xml.Load(strOverrideFile);
            }

            foreach (XmlNode node in xml.SelectSingleNode("Resource"))
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    htResource[node.Attributes["name"].Value] = node.InnerText;
                }
            }

            return LoadResource(htResource, strCulture, strCacheKey);
        }

        /// <summary>
        /// Reads the culture's file from the override root if it exists. Otherwise it reads the
        /// default culture's Override.xml from LanguageFilePath, and Load throws if that file is
        /// missing too.
        /// </summary>
        private static XmlDocument LoadOverrideResourceXML(string strCulture)
        {
            var xml = new XmlDocument();
            var strLanguageFile = $"{OverrideLanguagePath}/{strCulture}/Override.xml";
            strLanguageFile = strLanguageFile.Replace("/", "\\");
            if (File.Exists(strLanguageFile))
            {
                xml.Load(strLanguageFile);
            }
            else
            {
                strLanguageFile = $"{LanguageFilePath}/{DefaultCultureName}/Override.xml";
                strLanguageFile = strLanguageFile.Replace("/", "\\");
                xml.Load(strLanguageFile);
            }

            return xml;
        }

        /// <summary>
        /// HTTP cache entries get no absolute or sliding expiration and NotRemovable priority. A
        /// table therefore stays until the cache itself goes away, and edits to the XML files are
        /// not seen while it lives.
        /// </summary>
        private static void PutInCache(string key, IDictionary d, string languageFile)
        {
            if (m_UseHttpCache)
            {
                HttpRuntime.Cache.Insert(key, d, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
            }
            else
            {
                internalCache[key] = d;
            }
        }

        private static bool IsInCache(string key)
        {
            if (m_UseHttpCache)
            {
                if (HttpRuntime.Cache.Get(key) != null)
                {
                    return true;
                }
            }
            else
            {
                if (internalCache[key] != null)
                {
                    return true;
                }
            }

            return false;
        }

        private static IDictionary GetFromCache(string key)
        {
            if (m_UseHttpCache)
            {
                return (IDictionary)HttpRuntime.Cache[key];
            }

            return (IDictionary)internalCache[key];
        }

        /// <summary>
        /// Looks the key up in the table for GetCulture(). A missing key throws
        /// ApplicationException instead of returning null.
        /// </summary>
        public static string GetString(string strKey)
        {
            var htResource = GetResource();
            var strValue = (string)htResource[strKey];

            if (strValue == null)
            {
                throw new ApplicationException($"Resource value not found for key: {strKey}");
            }

            return strValue;
        }

        /// <summary>
        /// Same lookup for an explicit culture code, where null or "" selects DefaultCultureName.
        /// </summary>
        public static string GetString(string strKey, string languageCode)
        {
            var htResource = GetResource(languageCode);
            var strValue = (string)htResource[strKey];

            if (strValue == null)
            {
                throw new ApplicationException($"Resource value not found for key: {strKey}");
            }

            return strValue;
        }

        /// <summary>
        /// Returns the base file's XML as text without caching it; LoadResourceXML handles the
        /// fallback.
        /// </summary>
        public static string GetResourceXML(string languageCode)
        {
            using (var stringWriter = new StringWriter())
            {
                LoadResourceXML(languageCode).Save(stringWriter);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Returns "" when the culture has no Override.xml under OverrideLanguagePath, and
        /// otherwise the file's XML as text.
        /// </summary>
        public static string GetOverrideResourceXML(string languageCode)
        {
            using (var stringWriter = new StringWriter())
            {
                var strOverrideFile = $"{OverrideLanguagePath}/{languageCode}/Override.xml";
                if (File.Exists(strOverrideFile))
                {
                    LoadOverrideResourceXML(languageCode).Save(stringWriter);
                }

                return stringWriter.ToString();
            }
        }
    }
}
