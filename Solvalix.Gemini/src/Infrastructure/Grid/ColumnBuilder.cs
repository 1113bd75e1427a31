using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Solvalix.Gemini.Infrastructure.Grid.Collections;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    /// <summary>
    /// Adds columns to a grid: For shows a property of the row (named after it, HTML-encoded),
    /// Custom shows what the function returns as HTML.
    /// </summary>
    public class ColumnBuilder<T> where T : class
    {
        private readonly IList<GridColumn<T>> _columns;

        public ColumnBuilder(IList<GridColumn<T>> columns)
        {
            _columns = columns;
        }

        public GridColumn<T> For(Expression<Func<T, object>> propertySpecifier)
        {
            var body = propertySpecifier.Body is UnaryExpression ? ((UnaryExpression)propertySpecifier.Body).Operand : propertySpecifier.Body;
            var member = body as MemberExpression;
            var column = new GridColumn<T>(propertySpecifier.Compile(), member == null ? string.Empty : member.Member.Name, false);

            _columns.Add(column);
            return column;
        }

        public GridColumn<T> Custom(Func<T, object> customRenderer)
        {
            var column = new GridColumn<T>(customRenderer, string.Empty, true);

            _columns.Add(column);
            return column;
        }
    }
}
