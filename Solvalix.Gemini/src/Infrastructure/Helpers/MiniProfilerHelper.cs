/*
 * Wraps MvcMiniProfiler so that profiling only works while GeminiApp.Config.Debug is on. Otherwise
 * both members return null, which callers must handle.
 */
using MvcMiniProfiler;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public static class MiniProfilerHelper
    {
        /// <summary>
        /// Checks the debug flag on every read.
        /// </summary>
        public static MiniProfiler Current { get { return GeminiApp.Config.Debug ? MiniProfiler.Current : null; } }

        public static IHtmlString RenderIncludes(
          RenderPosition? position = null,
          bool? showTrivial = null,
          bool? showTimeWithChildren = null,
          int? maxTracesToShow = null,
          bool xhtml = false,
          bool? showControls = null)
        {
            if (!GeminiApp.Config.Debug) return null;

            return MiniProfiler.RenderIncludes(position, showTrivial, showTimeWithChildren, maxTracesToShow, xhtml, showControls);
        }
    }
}
