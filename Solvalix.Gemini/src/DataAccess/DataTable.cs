using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DataAccess
{
    /// <summary>
    /// Entry point for reading delimited text: <c>DataTable.New.Read(reader)</c>.
    /// </summary>
    public static class DataTable
    {
        public static DataTableBuilder New
        {
            get { return new DataTableBuilder(); }
        }
    }

    /// <summary>
    /// Reads delimited text (RFC 4180 quoting, quoted fields may span lines) whose first record is
    /// the header row.
    /// </summary>
    public class DataTableBuilder
    {
        /// <summary>
        /// Reads every record of <paramref name="reader"/>. A separator of '\0' is taken from the
        /// header line: the most frequent of comma, tab and semicolon outside quotes, comma if none.
        /// A record whose field count differs from the header's is padded or cut when
        /// <paramref name="allowMismatch"/> is set, and otherwise left out of the table and listed
        /// in <see cref="Pair.Errored"/> under its data row number with its text.
        /// </summary>
        public Pair Read(TextReader reader, char separator = '\0', bool allowMismatch = false)
        {
            var result = new Pair { Table = new MutableDataTable() };
            string text = reader.ReadToEnd();

            if (text.Length > 0 && text[0] == '\uFEFF')
                text = text.Substring(1);

            if (separator == '\0')
                separator = GuessSeparator(text);

            int position = 0;
            string raw;
            List<string> header = ReadRecord(text, ref position, separator, out raw);

            if (header == null)
                return result;

            var columns = header.Select(h => new Column(h.Trim(), 0)).ToArray();
            int rowNumber = 0;
            List<string> record;

            while ((record = ReadRecord(text, ref position, separator, out raw)) != null)
            {
                rowNumber++;

                if (record.Count != columns.Length)
                {
                    if (!allowMismatch)
                    {
                        result.Errored[rowNumber] = raw;
                        continue;
                    }

                    while (record.Count < columns.Length)
                        record.Add(string.Empty);
                }

                for (int i = 0; i < columns.Length; i++)
                    columns[i].Values.Add(record[i]);
            }

            result.Table.Columns = columns;
            return result;
        }

        private static char GuessSeparator(string text)
        {
            var counts = new Dictionary<char, int> { { ',', 0 }, { '\t', 0 }, { ';', 0 } };
            bool quoted = false;

            foreach (char c in text)
            {
                if (c == '"')
                    quoted = !quoted;
                else if (!quoted && (c == '\r' || c == '\n'))
                    break;
                else if (!quoted && counts.ContainsKey(c))
                    counts[c]++;
            }

            var best = counts.OrderByDescending(p => p.Value).First();
            return best.Value > 0 ? best.Key : ',';
        }

        // Returns null at the end of the text. A line with nothing on it is a record of one empty field.
        private static List<string> ReadRecord(string text, ref int position, char separator, out string raw)
        {
            raw = null;

            if (position >= text.Length)
                return null;

            int start = position;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;

            while (position < text.Length)
            {
                char c = text[position++];

                if (quoted)
                {
                    if (c == '"')
                    {
                        if (position < text.Length && text[position] == '"')
                        {
                            field.Append('"');
                            position++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    raw = text.Substring(start, position - 1 - start);

                    if (c == '\r' && position < text.Length && text[position] == '\n')
                        position++;

                    fields.Add(field.ToString());
                    return fields;
                }
                else
                {
                    field.Append(c);
                }
            }

            raw = text.Substring(start);
            fields.Add(field.ToString());
            return fields;
        }
    }
}
