/*
 * Carries what a renderer needs for one grid: the renderer itself, the ordered columns, the header
 * and data row sections, the empty text, the HTML attributes and the header toggle.
 */
using Solvalix.Gemini.Infrastructure.Grid.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public interface IGridModel<T> where T : class
    {
        IGridRenderer<T> Renderer { get; set; }

        IList<GridColumn<T>> Columns { get; }

        IGridSections<T> Sections { get; }

        string EmptyText { get; set; }

        IDictionary<string, object> Attributes { get; set; }

        bool RenderHeaders { get; set; }
    }
}
