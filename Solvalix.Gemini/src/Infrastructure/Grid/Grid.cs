/*
 * Builds an HTML table over a sequence of items through chained calls, each changing the grid's
 * model and returning the grid itself. Nothing is rendered until ToHtmlString, which hands the
 * model, data source and view context to the model's renderer and returns what it wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    /// <summary>
    /// An HTML grid of the given items, set up by chained calls and written by its renderer when
    /// it is turned into HTML.
    /// </summary>
    public class Grid<T> : IGrid<T> where T : class
    {
        private readonly IEnumerable<T> _dataSource;
        private readonly ViewContext _context;
        /// <summary>
        /// Starts with a default model; WithModel swaps it out, so settings made before that call
        /// stay on the old model.
        /// </summary>
        private IGridModel<T> _model = new GridModel<T>();

        public Grid(IEnumerable<T> dataSource, ViewContext context)
        {
            _dataSource = dataSource;
            _context = context;
        }

        public IGridModel<T> Model
        {
            get { return _model; }
        }

        public IGrid<T> WithModel(IGridModel<T> model)
        {
            _model = model;
            return this;
        }

        public IGrid<T> RenderHeaders(bool renderHeaders)
        {
            _model.RenderHeaders = renderHeaders;
            return this;
        }

        /// <summary>
        /// Each key is written into the model's attributes, so a repeated key overwrites the
        /// earlier value.
        /// </summary>
        public IGrid<T> Attributes(params Func<object, object>[] hash)
        {
            foreach (var pair in new Hash(hash))
            {
                _model.Attributes[pair.Key] = pair.Value;
            }

            return this;
        }

        public IGrid<T> HeaderRowAttributes(IDictionary<string, object> attributes)
        {
            // Every header row gets the same dictionary whatever row it is asked for.
            _model.Sections.HeaderRow.Attributes = row => attributes;
            return this;
        }

        public IGrid<T> RowAttributes(Func<GridRowViewData<T>, IDictionary<string, object>> attributes)
        {
            _model.Sections.Row.Attributes = attributes;
            return this;
        }

        public IGrid<T> Columns(Action<ColumnBuilder<T>> columnBuilder)
        {
            // The builder adds to the model's own column list, so columns render in the order they
            // are declared.
            columnBuilder(new ColumnBuilder<T>(_model.Columns));
            return this;
        }

        public IGrid<T> Empty(string emptyText)
        {
            _model.EmptyText = emptyText;
            return this;
        }

        /// <summary>
        /// The renderer writes into a StringWriter, which is disposed once its text has been read.
        /// </summary>
        public string ToHtmlString()
        {
            using (var writer = new StringWriter())
            {
                _model.Renderer.Render(_model, _dataSource, writer, _context);
                return writer.ToString();
            }
        }
    }
}
