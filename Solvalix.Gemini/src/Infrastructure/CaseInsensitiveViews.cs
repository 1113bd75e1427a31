using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.WebPages;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Razor view engine for hosts whose file system tells letter case apart (Mono on Linux). The code
    /// names views as "~/Views/..." and as "~/views/...", and MVC builds paths from route values, so
    /// each virtual path is first matched onto the casing found on disk. The engine also registers
    /// the same mapping for the paths that WebPages resolves itself (Layout, RenderPage, _ViewStart).
    /// On a file system that ignores case the paths come back as they were.
    /// </summary>
    public class CaseInsensitiveRazorViewEngine : RazorViewEngine
    {
        private static readonly object Sync = new object();

        private static bool _factoryRegistered;

        public CaseInsensitiveRazorViewEngine()
        {
            lock (Sync)
            {
                if (!_factoryRegistered)
                {
                    VirtualPathFactoryManager.RegisterVirtualPathFactory(new CaseInsensitiveVirtualPathFactory());
                    _factoryRegistered = true;
                }
            }
        }

        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return base.FileExists(controllerContext, CasePaths.Fix(virtualPath));
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return base.CreateView(controllerContext, CasePaths.Fix(viewPath), CasePaths.Fix(masterPath));
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return base.CreatePartialView(controllerContext, CasePaths.Fix(partialPath));
        }
    }

    /// <summary>
    /// Resolves the pages that WebPages looks up by path (layouts, _ViewStart, RenderPage) in any case.
    /// </summary>
    public class CaseInsensitiveVirtualPathFactory : IVirtualPathFactory
    {
        public bool Exists(string virtualPath)
        {
            return HostingEnvironment.VirtualPathProvider.FileExists(CasePaths.Fix(virtualPath));
        }

        public object CreateInstance(string virtualPath)
        {
            return BuildManager.CreateInstanceFromVirtualPath(CasePaths.Fix(virtualPath), typeof(object));
        }
    }

    /// <summary>
    /// Maps an application virtual path onto the casing of the files on disk. Found paths are kept;
    /// a path with no match on disk is returned unchanged and looked up again next time.
    /// </summary>
    public static class CasePaths
    {
        private static readonly ConcurrentDictionary<string, string> Found = new ConcurrentDictionary<string, string>(StringComparer.Ordinal);

        public static string Fix(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath) || HostingEnvironment.ApplicationPhysicalPath == null)
                return virtualPath;

            string path;

            if (Found.TryGetValue(virtualPath, out path))
                return path;

            path = Resolve(virtualPath);

            if (path != null)
            {
                Found[virtualPath] = path;
                return path;
            }

            return virtualPath;
        }

        private static string Resolve(string virtualPath)
        {
            var appRelative = VirtualPathUtility.ToAppRelative(virtualPath);

            if (!appRelative.StartsWith("~/"))
                return null;

            var segments = appRelative.Substring(2).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var physical = HostingEnvironment.ApplicationPhysicalPath;

            for (int i = 0; i < segments.Length; i++)
            {
                var last = i == segments.Length - 1;
                var exact = Path.Combine(physical, segments[i]);

                if (!(last ? File.Exists(exact) : Directory.Exists(exact)))
                {
                    if (!Directory.Exists(physical))
                        return null;

                    var entries = last ? Directory.GetFiles(physical) : Directory.GetDirectories(physical);
                    var match = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), segments[i], StringComparison.OrdinalIgnoreCase));

                    if (match == null)
                        return null;

                    segments[i] = Path.GetFileName(match);
                    exact = match;
                }

                physical = exact;
            }

            return "~/" + string.Join("/", segments);
        }
    }
}
