/*
 * Groups by several property paths given as strings: each is parsed with Dynamic LINQ into a
 * T-to-object lambda and compiled, and the selectors go, in order, to the GroupByMany overload
 * that takes delegates.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;

namespace Solvalix.Gemini.Infrastructure
{
    public static class Ext
    {
        public static IEnumerable<GroupResult> GroupByMany<T>(this IEnumerable<T> elements, params string[] groupSelectors)
        {
            var selectors = new List<Func<T, object>>(groupSelectors.Length);
            foreach (string s in groupSelectors)
            {
                var selector = DynamicExpression.ParseLambda(typeof(T), typeof(object), s) as System.Linq.Expressions.Expression<Func<T, object>>;
                selectors.Add(selector.Compile());
            }
            return elements.GroupByMany(selectors.ToArray());
        }
    }
}
