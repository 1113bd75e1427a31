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
                template = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + pathAndTemplate);

                // Nothing is cached while debugging is enabled or debug is true, so edits to
                // template files show up at once. HttpContext.Current must be non-null here.
                if (!HttpContext.Current.IsDebuggingEnabled && !debug)
                    _cacheManager.Set<string>(pathAndTemplate, template);
            }

            return template;
        }

        public virtual void Dispose()
        {            
            _cacheManager.Dispose();
        }
    }
}
