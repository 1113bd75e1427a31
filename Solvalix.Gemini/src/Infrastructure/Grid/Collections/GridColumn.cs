using System;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Grid.Collections
{
    /// <summary>
    /// One column of a grid: its header text, its cell attributes and how a cell is written. A
    /// custom column writes its value as HTML; any other column HTML-encodes it.
    /// </summary>
    public class GridColumn<T> where T : class
    {
        private readonly Func<T, object> _value;

        public GridColumn(Func<T, object> value, string name, bool isCustom)
        {
            _value = value;
            Name = name;
            DisplayName = name;
            IsCustom = isCustom;
            CellAttributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsCustom { get; private set; }

        public IDictionary<string, object> CellAttributes { get; private set; }

        public GridColumn<T> Named(string displayName)
        {
            DisplayName = displayName;
            return this;
        }

        public GridColumn<T> Attributes(params Func<object, object>[] hash)
        {
            foreach (var pair in new Hash(hash))
            {
                CellAttributes[pair.Key] = pair.Value;
            }

            return this;
        }

        public string GetValue(T item)
        {
            var value = _value(item);
            var text = value == null ? string.Empty : value.ToString();

            return IsCustom ? text : HttpUtility.HtmlEncode(text);
        }
    }
}
