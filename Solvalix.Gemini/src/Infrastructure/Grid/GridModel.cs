/*
 * Holds what a renderer needs to draw one grid: its columns, its header and row sections, its
 * table attributes, its empty text and whether headers show. Columns and Sections return the same
 * instances for the model's whole life, so callers add to them in place. The renderer and the
 * attributes can be replaced through their setters.
 */
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Infrastructure.Grid.Collections;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    /// <summary>
    /// What a grid holds until it is rendered: an HTML table renderer, headers shown, no columns.
    /// </summary>
    public class GridModel<T> : IGridModel<T> where T : class
    {
        private readonly List<GridColumn<T>> _columns = new List<GridColumn<T>>();
        private readonly GridSections<T> _sections = new GridSections<T>();

        public GridModel()
        {
            Renderer = new HtmlTableGridRenderer<T>();
            // Keys compare without regard to case, so "Class" and "class" name one attribute.
            Attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            RenderHeaders = true;
            EmptyText = string.Empty;
        }

        public IGridRenderer<T> Renderer { get; set; }

        public IList<GridColumn<T>> Columns
        {
            get { return _columns; }
        }

        public IGridSections<T> Sections
        {
            get { return _sections; }
        }

        public string EmptyText { get; set; }

        public IDictionary<string, object> Attributes { get; set; }

        public bool RenderHeaders { get; set; }
    }
}
