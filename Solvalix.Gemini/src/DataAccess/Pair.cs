using System.Collections.Generic;

namespace DataAccess
{
    /// <summary>
    /// The outcome of reading an import file: the table, and the data rows that could not be
    /// taken into it, keyed by their 1-based data row number (the header row is row 0).
    /// </summary>
    public class Pair
    {
        public Pair()
        {
            Errored = new Dictionary<int, string>();
        }

        public MutableDataTable Table { get; set; }

        public Dictionary<int, string> Errored { get; set; }
    }
}
