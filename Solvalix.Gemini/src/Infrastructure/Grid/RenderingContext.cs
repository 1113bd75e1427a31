/*
 * Bundles the output writer, view context and view engines handed to GridRow section renderers;
 * all three are fixed at construction.
 */
using System.IO;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public class RenderingContext
    {
        public TextWriter Writer { get; private set; }
        public ViewContext ViewContext { get; private set; }
        public ViewEngineCollection ViewEngines { get; private set; }

        public RenderingContext(TextWriter writer, ViewContext viewContext, ViewEngineCollection viewEngines)
        {
            Writer = writer;
            ViewContext = viewContext;
            ViewEngines = viewEngines;
        }
    }
}
