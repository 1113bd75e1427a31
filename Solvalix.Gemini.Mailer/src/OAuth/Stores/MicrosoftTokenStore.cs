/*
 * Connects an MSAL token cache to an OAuth settings object. The cache is read from the settings'
 * encrypted TokenStore bytes before each access and written back, encrypted, after any access that
 * changed it. EnableSerialization registers the two callbacks, and must be called before the cache
 * is used. A single static lock is shared by every instance. After a change, the optional
 * persister callback gets the new encrypted bytes so the caller can save them.
 */
using Solvalix.Gemini.Commons.System;
using Microsoft.Identity.Client;
using System;

namespace Solvalix.Gemini.Mailer.OAuth.Stores
{
    public class MicrosoftTokenStore
    {
        /// <summary>
        /// Static, so reads and writes of any settings object are serialized across all instances
        /// in the process.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly IOAuthSettings settings;
        private readonly Action<byte[]> persister;

        public MicrosoftTokenStore(IOAuthSettings settings, Action<byte[]> persister)
        {
            this.settings = settings;
            this.persister = persister;
        }

        public bool HasUpdated { get; set; }

        public void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock(FileLock)
            {
                // When TokenStore is null or empty, null is passed to the deserializer instead of
                // decrypting.
                byte[] decrypted = null;
                if (settings.TokenStore != null && settings.TokenStore.Length > 0)
                {
                    decrypted = SecretsHelper.Decrypt(settings.TokenStore, SecretsHelper.EncryptionKey);
                }
                args.TokenCache.DeserializeMsalV3(decrypted);
            }
        }

        /// <summary>
        /// Writes only when MSAL reports that the cache changed, so plain reads never touch
        /// TokenStore or call the persister.
        /// </summary>
        public void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                HasUpdated = true;
                lock (FileLock)
                {
                    settings.TokenStore = SecretsHelper.Encrypt(args.TokenCache.SerializeMsalV3(), SecretsHelper.EncryptionKey);
                    // Receives the same encrypted array that was just stored on the settings.
                    persister?.Invoke(settings.TokenStore);
                }
            }
        }

        public void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
