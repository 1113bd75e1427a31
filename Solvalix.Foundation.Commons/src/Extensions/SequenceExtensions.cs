using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Lists and orders made from sequences: by a converter, or by a property named in text.
    /// </summary>
    public static class SequenceExtensions
    {
        /// <summary>
        /// Each item converted by the selector, in order, as a new list; null gives an empty list.
        /// </summary>
        public static List<R> ToList<T, R>(this IEnumerable<T> items, Func<T, R> selector)
        {
            return items == null ? new List<R>() : items.Select(selector).ToList();
        }

        /// <summary>
        /// Orders by the value of the named property, ascending; a dotted name such as
        /// "Entity.Code" reads through nested properties. A null on the way sorts first.
        /// </summary>
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> items, string property)
        {
            return items.OrderBy(item => PropertyValue(item, property));
        }

        private static object PropertyValue(object item, string property)
        {
            foreach (var name in property.Split('.'))
            {
                if (item == null)
                {
                    return null;
                }

                var info = item.GetType().GetProperty(name);

                if (info == null)
                {
                    throw new ArgumentException(string.Format("{0} has no property {1}.", item.GetType().Name, name), "property");
                }

                item = info.GetValue(item, null);
            }

            return item;
        }
    }
}
