using System;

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
