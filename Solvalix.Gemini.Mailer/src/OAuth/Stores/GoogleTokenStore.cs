/*
 * Implements Google's IDataStore on top of a single byte array, the TokenStore property of the
 * OAuth settings. All entries live in one dictionary, which is turned into JSON, and that JSON
 * string is binary-serialized into TokenStore. Every get, store or delete decodes the whole
 * dictionary, and every change re-encodes it. HasUpdated records that a write has happened, so
 * callers know the settings need saving. GoogleTokenProvider uses its state string as the key.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.System;
using Google.Apis.Json;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace Solvalix.Gemini.Mailer.OAuth.Stores
{
    public class GoogleTokenStore : IDataStore
    {
        /// <summary>
        /// Becomes true on the first Encode and is never reset by this class.
        /// </summary>
        public bool HasUpdated { get; private set; }

        [Serializable]
        private class TokenStore<T>
        {
            /// <summary>
            /// Not used by Decode or Encode, which serialize a plain JSON string instead.
            /// </summary>
            public Dictionary<string, T> Store { get; set; }
        }

        // Only a plain string is expected in the stored data; any typed object is refused.
        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in token store: " + typeName);
            }
        }

        private readonly IOAuthSettings _settings;

        public GoogleTokenStore(IOAuthSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// A null TokenStore gives an empty dictionary. Otherwise the bytes are expected to contain
        /// exactly one serialized string, holding the JSON form of the dictionary.
        /// </summary>
        private Dictionary<string, T> Decode<T>()
        {
            if (_settings.TokenStore == null) return new Dictionary<string, T>();

            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter { Binder = new StringOnlyBinder() };
                stream.Write(_settings.TokenStore, 0, _settings.TokenStore.Length);
                stream.Seek(0, SeekOrigin.Begin);

                var storeJson = formatter.Deserialize(stream) as string;
                return storeJson.FromJson<Dictionary<string, T>>();
            }
        }

        /// <summary>
        /// Every write replaces the whole TokenStore array with the newly serialized dictionary.
        /// </summary>
        private void Encode<T>(Dictionary<string, T> store)
        {
            HasUpdated = true;
            var storeJson = store.ToJson();

            using (var stream = new MemoryStream())
            {

                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, storeJson);

                _settings.TokenStore = stream.ToArray();
            }
        }

        /// <summary>
        /// Drops all stored entries by nulling the array, without decoding anything.
        /// </summary>
        public Task ClearAsync()
        {
            _settings.TokenStore = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns without writing when there is nothing stored or the key is absent, so HasUpdated
        /// only changes when an entry is actually removed.
        /// </summary>
        public Task DeleteAsync<T>(string key)
        {
            if (_settings.TokenStore == null) return Task.CompletedTask;

            var dic = Decode<T>();
            if (dic.ContainsKey(key))
            {
                dic.Remove(key);
                Encode(dic);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing store or missing key returns default(T), which for token classes means null.
        /// </summary>
        public Task<T> GetAsync<T>(string key)
        {
            if (_settings.TokenStore == null) return Task.FromResult(default(T));

            var dic = Decode<T>();
            if (dic.ContainsKey(key)) return Task.FromResult(dic[key]);

            return Task.FromResult(default(T));
        }

        /// <summary>
        /// Works as an upsert: an existing entry under the key is removed, then the new value is
        /// added and the dictionary re-encoded. With no existing store this starts from the empty
        /// dictionary that Decode returns.
        /// </summary>
        public Task StoreAsync<T>(string key, T value)
        {
            var dic = Decode<T>();
            if (dic != null)
            {
                if (dic.ContainsKey(key)) dic.Remove(key);
                dic.Add(key, value);
                Encode(dic);
            }

            return Task.CompletedTask;
        }

    }
}
