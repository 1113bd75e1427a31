using System.Collections.Generic;

namespace DataAccess
{
    /// <summary>
    /// One named column of a table that was read for an import: its header and its cell values
    /// in row order.
    /// </summary>
    public class Column
    {
        public Column(string name, int count)
        {
            Name = name;
            Values = new List<string>(count > 0 ? count : 0);
        }

        public string Name { get; set; }

        public List<string> Values { get; set; }
    }
}
