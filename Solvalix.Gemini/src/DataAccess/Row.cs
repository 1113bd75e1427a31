using System.Collections.Generic;

namespace DataAccess
{
    /// <summary>
    /// One data row of a <see cref="MutableDataTable"/>: a value for each column, by position.
    /// </summary>
    public class Row
    {
        public Row(IList<string> values)
        {
            Values = values;
        }

        public IList<string> Values { get; private set; }
    }
}
