using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    /// <summary>
    /// The options of a grid, each returning the grid so calls can be chained.
    /// </summary>
    public interface IGridWithOptions<T> where T : class
    {
        IGridModel<T> Model { get; }

        IGrid<T> RenderHeaders(bool renderHeaders);

        IGrid<T> Attributes(params Func<object, object>[] hash);

        IGrid<T> HeaderRowAttributes(IDictionary<string, object> attributes);

        IGrid<T> RowAttributes(Func<GridRowViewData<T>, IDictionary<string, object>> attributes);

        IGrid<T> Columns(Action<ColumnBuilder<T>> columnBuilder);

        IGrid<T> Empty(string emptyText);
    }
}
