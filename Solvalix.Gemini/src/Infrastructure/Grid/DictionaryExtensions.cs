/*
 * Builds and renders string-keyed attribute dictionaries for the grid. Lambdas such as id => 5
 * become entries keyed by their parameter name, an object's properties become entries keyed by
 * property name, and a finished dictionary is turned into an HTML attribute string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Each lambda's first parameter name becomes the key and its return value the value, so
        /// dict.Add(id =&gt; 5) adds "id" → 5. The lambda is invoked with null, so its argument
        /// must not be used. A null dictionary or array is returned unchanged.
        /// </summary>
        public static IDictionary<string, T> Add<T>(this IDictionary<string, T> dict, params Func<object, T>[] hash)
        {
            if (dict == null || hash == null)
            {
                return dict;
            }

            foreach (var pair in hash)
            {
                dict.Add(pair.Method.GetParameters()[0].Name, pair.Invoke(null));
            }

            return dict;
        }
        
        /// <summary>
        /// Non-generic counterpart of the method above, with the same parameter-name keying and
        /// null handling.
        /// </summary>
        public static IDictionary Add(this IDictionary dict, params Func<object, object>[] hash)
        {
            if (dict == null || hash == null)
            {
                return dict;
            }

            foreach (var pair in hash)
            {
                dict.Add(pair.Method.GetParameters()[0].Name, pair.Invoke(null));
            }

            return dict;
        }

        public static Dictionary<string, object> AnonymousObjectToCaseSensitiveDictionary(object objectToConvert)
        {
            // An ordinal comparer keeps keys that differ only by case apart. The indexer
            // assignment overwrites instead of throwing on a repeated name.
            var dict = new Dictionary<string, object>(StringComparer.Ordinal);
            if (objectToConvert != null)
            {
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(objectToConvert))
                {
                    dict[descriptor.Name] = descriptor.GetValue(objectToConvert);
                }
            }

            return dict;
        }

        public static string ToHtmlAttributes(IDictionary<string, object> attributes)
        {
            if(attributes == null || attributes.Count == 0)
            {
                return String.Empty;
            }

            // Only values are attribute-encoded; keys are written as given. A null value formats
            // as an empty string, so {class: null} yields class="", and {title: a"b} yields
            // title="a&quot;b".
            var format = attributes.Select(pair => new { pair, value = pair.Value == null ? null : HttpUtility.HtmlAttributeEncode(pair.Value.ToString()) })
                .Select(a => String.Format("{0}=\"{1}\"", a.pair.Key, a.value));

            return String.Join(" ", format.ToArray());
        }
    }
}
