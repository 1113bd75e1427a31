/*
 * Gets access tokens for an Exchange mailbox through MSAL's public-client username/password flow,
 * using the client id and tenant from the mailbox's OAuth settings. The stored password is
 * encrypted; it is decrypted and copied into a SecureString before being sent to MSAL. Scopes and
 * the settings come from the base provider. No token cache store is attached here.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;
using Microsoft.Identity.Client;
using System.Linq;
using System.Security;

namespace Solvalix.Gemini.Mailer.OAuth.TokenProviders
{
    public class EwsTokenProvider :  BaseTokenProvider, IEwsTokenProvider
    {
        private IPublicClientApplication publicClient;

        public EwsTokenProvider(IOAuthSettings oAuthSettings, string state, string baseUrl) : base(oAuthSettings, state, baseUrl)
        {
            var config = new PublicClientApplicationOptions()
            {
                ClientId = oAuthSettings.ClientId,
                TenantId = oAuthSettings.TenantId
            };
            this.publicClient = PublicClientApplicationBuilder.CreateWithApplicationOptions(config).Build();
        }

        /// <summary>
        /// Blocks on the async MSAL call and returns only the access token string; failures come
        /// out of .Result as exceptions.
        /// </summary>
        public string AquireTokenByUsernamePassword(string username)
        {
            var result = publicClient.AcquireTokenByUsernamePassword(Scopes, username, BuildPassword(settings.Password))
                .ExecuteAsync().Result.AccessToken;

            return result;
        }

        private SecureString BuildPassword(string encryptedPassword)
        {
            // settings.Password holds ciphertext; it is decrypted with the shared key, then
            // appended one character at a time.
            var password = SecretsHelper.Decrypt(encryptedPassword, SecretsHelper.EncryptionKey);
            var securePassword = new SecureString();
            password.ToList().ForEach((c) => { securePassword.AppendChar(c); });
            return securePassword;
        }
    }
}
