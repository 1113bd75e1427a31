/*
 * Dictionaries with case-insensitive string keys, built from lambdas whose parameter names become
 * keys, for example new Hash(id => 5).
 */
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public class Hash<TValue> : Dictionary<string, TValue>
    {
        /// <summary>
        /// Capacity is preset to the lambda count. Two lambdas whose parameter names differ only by
        /// case collide and make Add throw.
        /// </summary>
        public Hash(params Func<object, TValue>[] hash)
            : base((hash == null ? 0 : hash.Length), StringComparer.OrdinalIgnoreCase)
        {
            if (hash != null)
            {
                foreach (var pair in hash)
                {
                    Add(pair.Method.GetParameters()[0].Name, pair.Invoke(null));
                }
            }
        }

        /// <summary>
        /// A new empty instance is created on each access, so changes never leak between callers.
        /// </summary>
        public static Dictionary<string, TValue> Empty { get { return new Dictionary<string, TValue>(0, StringComparer.OrdinalIgnoreCase); } }
    }

    public class Hash : Hash<object>
    {
        public Hash(params Func<object, object>[] hash)
            : base(hash)
        {
        }
    }
}
