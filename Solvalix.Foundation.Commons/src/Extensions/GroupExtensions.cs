using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// One group of a nested grouping: its key, how many items it holds, the items, and the
    /// groups by the next selector (null at the last level).
    /// </summary>
    public class GroupResult
    {
        public object Key { get; set; }

        public int Count { get; set; }

        public IEnumerable Items { get; set; }

        public IEnumerable<GroupResult> SubGroups { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Key, Count);
        }
    }

    public static class GroupExtensions
    {
        /// <summary>
        /// Groups by the first selector, each group again by the next one, and so on. With no
        /// selectors the result is null.
        /// </summary>
        public static IEnumerable<GroupResult> GroupByMany<T>(this IEnumerable<T> elements, params Func<T, object>[] groupSelectors)
        {
            if (groupSelectors == null || groupSelectors.Length == 0)
            {
                return null;
            }

            var selector = groupSelectors[0];
            var next = groupSelectors.Skip(1).ToArray();

            return elements.GroupBy(selector).Select(g => new GroupResult
            {
                Key = g.Key,
                Count = g.Count(),
                Items = g,
                SubGroups = g.GroupByMany(next)
            });
        }
    }
}
