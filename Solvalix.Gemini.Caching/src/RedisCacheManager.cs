using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Solvalix.Foundation.Contracts;
using StackExchange.Redis;

namespace Solvalix.Gemini.Caching
{
    /// <summary>
    /// A cache store that several web nodes share: values live in a Redis server, written with the
    /// binary formatter (the cached entities are [Serializable]). The site uses it when the app
    /// setting "solvalix.cacheprovider" is "RedisCacheManager"; the app setting "solvalix.redis"
    /// names the server (a StackExchange.Redis configuration string, "localhost" when unset).
    /// </summary>
    public class RedisCacheManager : ICacheManager
    {
        /// <summary>
        /// One connection for the process, opened on first use and shared by every instance
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> _connection = new Lazy<ConnectionMultiplexer>(
            () => ConnectionMultiplexer.Connect(ConfigurationManager.AppSettings["solvalix.redis"] ?? "localhost"));

        private IDatabase Database
        {
            get { return _connection.Value.GetDatabase(); }
        }

        public T Get<T>(string key)
        {
            byte[] data = Database.StringGet(key);

            if (data == null)
            {
                return default(T);
            }

            using (var stream = new MemoryStream(data))
            {
                object value = new BinaryFormatter().Deserialize(stream);

                return value is T ? (T)value : default(T);
            }
        }

        /// <summary>
        /// False when the value cannot be written (a type that is not serializable): the key then
        /// stays empty and readers load the value from its source.
        /// </summary>
        public bool Set<T>(string key, T value)
        {
            if (value == null)
            {
                Database.KeyDelete(key);
                return true;
            }

            byte[] data;

            try
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    data = stream.ToArray();
                }
            }
            catch (SerializationException)
            {
                Database.KeyDelete(key);
                return false;
            }

            return Database.StringSet(key, data);
        }

        public bool Remove(string key)
        {
            return Database.KeyDelete(key);
        }

        /// <summary>
        /// The connection belongs to the process and serves the next request, so nothing is closed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
