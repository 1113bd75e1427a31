/*
 * A renderer writes a grid model over a data source to a TextWriter. A grid takes its model
 * through the chainable WithModel and, as an IHtmlString, yields markup that a view emits without
 * encoding it again.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public interface IGridRenderer<T> where T : class
    {
        void Render(IGridModel<T> gridModel, IEnumerable<T> dataSource, TextWriter output, ViewContext viewContext);
    }

    public interface IGrid<T> : IGridWithOptions<T>, IHtmlString where T : class
    {
        IGrid<T> WithModel(IGridModel<T> model);
    }
}
