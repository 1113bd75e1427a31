using System;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// A simple serializable key/value holder; the parameterless constructor leaves both at their
    /// type defaults.
    /// </summary>
    [Serializable]
    public class Pair<K,V>
    {
        public K Key { get; set; }

        public V Value { get; set; }

        /// <summary>
        /// Key and Value under their positional names; written to JSON once, as Key and Value.
        /// </summary>
        [JsonIgnore]
        public K First { get { return Key; } set { Key = value; } }

        [JsonIgnore]
        public V Second { get { return Value; } set { Value = value; } }

        public Pair(K key, V value)
        {
            Key = key;
            Value = value;
        }

        public Pair()
        {
            Key = default(K);
            Value = default(V);
        }
    }
}
