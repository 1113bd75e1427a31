using System.Collections.Generic;
using System.Linq;

namespace DataAccess
{
    /// <summary>
    /// A table held as columns. Rows are built from the columns: row i holds the i-th value of each
    /// column, and an empty string where a column has no header (null slot) or fewer values.
    /// </summary>
    public class MutableDataTable
    {
        public MutableDataTable()
        {
            Columns = new Column[0];
        }

        public Column[] Columns { get; set; }

        public IEnumerable<Row> Rows
        {
            get
            {
                var columns = Columns ?? new Column[0];
                int count = columns.Where(c => c != null && c.Values != null).Select(c => c.Values.Count).DefaultIfEmpty(0).Max();

                for (int i = 0; i < count; i++)
                {
                    var values = new string[columns.Length];

                    for (int j = 0; j < columns.Length; j++)
                    {
                        var column = columns[j];
                        values[j] = column != null && column.Values != null && i < column.Values.Count && column.Values[i] != null ? column.Values[i] : string.Empty;
                    }

                    yield return new Row(values);
                }
            }
        }
    }
}
