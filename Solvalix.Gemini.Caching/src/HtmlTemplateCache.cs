using System;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Contracts.Caching;
using System.IO;
using System.Web;


namespace Solvalix.Gemini.Caching
{
    /// <summary>
    /// Caches file contents using the relative path itself as the key, without a prefix.
    /// </summary>
    public class HtmlTemplateCache : IHtmlTemplateCache
    {
        protected ICacheManager _cacheManager;

        public HtmlTemplateCache(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public virtual string Get(string pathAndTemplate, bool debug = false)
        {
            string template = _cacheManager.Get<string>(pathAndTemplate);

            if (!template.HasValue())
            {                
                // The path is appended directly to the application base directory. A missing file
                // makes File.ReadAllText throw.
                template = File.ReadAllText(OnDisk(AppDomain.CurrentDomain.BaseDirectory, pathAndTemplate));

                // Nothing is cached while debugging is enabled or debug is true, so edits to
                // template files show up at once. HttpContext.Current must be non-null here.
                if (!HttpContext.Current.IsDebuggingEnabled && !debug)
                    _cacheManager.Set<string>(pathAndTemplate, template);
            }

            return template;
        }

        /// <summary>
        /// The callers name files with Windows separators and in another letter case than the files
        /// on disk ("\views\planner\cards\level2.cshtml" for Views/Planner/cards): on a file system
        /// that tells case apart each part of the path is matched onto the name found on disk.
        /// </summary>
        static string OnDisk(string root, string relative)
        {
            var found = root;

            foreach (var part in relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var exact = Path.Combine(found, part);

                if (!File.Exists(exact) && !Directory.Exists(exact) && Directory.Exists(found))
                    exact = Array.Find(Directory.GetFileSystemEntries(found), e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) ?? exact;

                found = exact;
            }

            return found;
        }

        public virtual void Dispose()
        {            
            _cacheManager.Dispose();
        }
    }
}
