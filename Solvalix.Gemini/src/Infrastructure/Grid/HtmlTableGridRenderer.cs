/*
 * Writes the model as one HTML table to the output in a single pass: the table tag, an optional
 * header row, then the body. Attribute dictionaries become tag attributes through Tag. Header text
 * and empty text are HTML-encoded, while cell values from column.GetValue are written as returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    /// <summary>
    /// Writes a grid as an HTML table: the header row when the model asks for it, then one row per
    /// item, or a single cell with the empty text when there are no items.
    /// </summary>
    public class HtmlTableGridRenderer<T> : IGridRenderer<T> where T : class
    {
        public void Render(IGridModel<T> gridModel, IEnumerable<T> dataSource, TextWriter output, ViewContext viewContext)
        {
            // A null source is treated as empty, and the items are listed once so Count and
            // indexing do not enumerate the source again.
            var items = dataSource == null ? new List<T>() : dataSource.ToList();

            output.Write(Tag("table", gridModel.Attributes));

            if (gridModel.RenderHeaders)
            {
                output.Write("<thead>" + Tag("tr", gridModel.Sections.HeaderRow.Attributes(new GridRowViewData<T>(null, false))));

                foreach (var column in gridModel.Columns)
                {
                    output.Write(Tag("th", column.CellAttributes) + HttpUtility.HtmlEncode(column.DisplayName) + "</th>");
                }

                output.Write("</tr></thead>");
            }

            output.Write("<tbody>");

            if (items.Count == 0)
            {
                // The empty message's colspan is the model's column count, so the one cell spans
                // the whole table.
                output.Write("<tr><td colspan=\"" + gridModel.Columns.Count + "\">" + HttpUtility.HtmlEncode(gridModel.EmptyText) + "</td></tr>");
            }

            for (int i = 0; i < items.Count; i++)
            {
                // The flag passed is true for odd indexes: rows 0, 2 and 4 get false, and rows 1
                // and 3 get true.
                output.Write(Tag("tr", gridModel.Sections.Row.Attributes(new GridRowViewData<T>(items[i], i % 2 == 1))));

                foreach (var column in gridModel.Columns)
                {
                    output.Write(Tag("td", column.CellAttributes) + column.GetValue(items[i]) + "</td>");
                }

                output.Write("</tr>");
            }

            output.Write("</tbody></table>");
        }

        private static string Tag(string name, IDictionary<string, object> attributes)
        {
            var html = DictionaryExtensions.ToHtmlAttributes(attributes);

            // With no attributes the tag is bare, such as "<tr>"; otherwise a space separates the
            // name from the attribute text.
            return html.Length == 0 ? "<" + name + ">" : "<" + name + " " + html + ">";
        }
    }
}
