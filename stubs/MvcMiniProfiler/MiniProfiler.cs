// Stand-in for MvcMiniProfiler (not served by any package registry), written for this code base.
// A profiler started for a request times the steps taken under it (name and milliseconds, kept on
// the profiler); nothing is stored or shown, so RenderIncludes emits no markup. Steps finer than
// the level the profiler was started with are not timed, and a step on no profiler is a no-op.

namespace MvcMiniProfiler
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Web;

    public enum ProfileLevel
    {
        Info = 0,
        Verbose = 1
    }

    public enum RenderPosition
    {
        Left = 0,
        Right = 1
    }

    public class MiniProfiler
    {
        private const string ContextKey = "MvcMiniProfiler.MiniProfiler";

        private readonly Stopwatch _watch = Stopwatch.StartNew();

        private MiniProfiler(ProfileLevel level)
        {
            Level = level;
            Timings = new List<Timing>();
        }

        public ProfileLevel Level { get; private set; }

        public List<Timing> Timings { get; private set; }

        public double DurationMilliseconds
        {
            get { return _watch.Elapsed.TotalMilliseconds; }
        }

        /// <summary>
        /// The profiler of the current request, or null when none was started.
        /// </summary>
        public static MiniProfiler Current
        {
            get
            {
                var context = HttpContext.Current;

                return context == null ? null : context.Items[ContextKey] as MiniProfiler;
            }
        }

        public static MiniProfiler Start(ProfileLevel level)
        {
            var context = HttpContext.Current;

            if (context == null)
            {
                return null;
            }

            var profiler = new MiniProfiler(level);
            context.Items[ContextKey] = profiler;

            return profiler;
        }

        public static void Stop()
        {
            var profiler = Current;

            if (profiler != null)
            {
                profiler._watch.Stop();
            }
        }

        public static IHtmlString RenderIncludes(RenderPosition? position = null, bool? showTrivial = null, bool? showTimeWithChildren = null, int? maxTracesToShow = null, bool xhtml = false, bool? showControls = null)
        {
            return new HtmlString(string.Empty);
        }
    }

    /// <summary>
    /// One timed step; its duration is fixed when it is disposed.
    /// </summary>
    public class Timing : IDisposable
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        internal Timing(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public double DurationMilliseconds
        {
            get { return _watch.Elapsed.TotalMilliseconds; }
        }

        public void Dispose()
        {
            _watch.Stop();
        }
    }

    public static class MiniProfilerExtensions
    {
        /// <summary>
        /// Times the work done until the result is disposed; null (nothing to dispose) when there is
        /// no profiler or the step is finer than its level.
        /// </summary>
        public static IDisposable Step(this MiniProfiler profiler, string name, ProfileLevel level = ProfileLevel.Info)
        {
            if (profiler == null || level > profiler.Level)
            {
                return null;
            }

            var timing = new Timing(name);

            lock (profiler.Timings)
            {
                profiler.Timings.Add(timing);
            }

            return timing;
        }
    }
}
