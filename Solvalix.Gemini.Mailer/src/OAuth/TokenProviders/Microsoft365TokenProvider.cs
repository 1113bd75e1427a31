/*
 * Runs Microsoft 365 OAuth through an MSAL confidential client whose user token cache is
 * persisted, encrypted, in the settings' TokenStore through MicrosoftTokenStore. The constructor
 * builds the client from the settings' client id, tenant and decrypted secret, then hooks up the
 * cache straight away, so every later call reads and writes the stored tokens. After the user
 * grants access, AcquireTokenByAuthorizationCode fills the cache. AquireTokenSilently and
 * AquireXOAuthKey then use the first cached account. Every call blocks on MSAL's async API.
 */
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Mailer.OAuth.Stores;
using Microsoft.Identity.Client;
using System;
using System.Linq;

namespace Solvalix.Gemini.Mailer.OAuth.TokenProviders
{
    public class Microsoft365TokenProvider : BaseTokenProvider, ITokenProvider
    {
        private readonly string state;
        private IConfidentialClientApplication confidentialClient;
        private readonly Action<byte[]> persister;

        private MicrosoftTokenStore _store;

        public Microsoft365TokenProvider(IOAuthSettings settings, string state, string baseUrl, Action<byte[]> persister) : base(settings, state, baseUrl)
        {
            var clientSecret = SecretsHelper.Decrypt(settings.ClientSecret, SecretsHelper.EncryptionKey);
            this.persister = persister;
            // Uses the public Azure cloud with the settings' tenant and authority validation
            // turned on, and redirects to the base provider's RedirectUrl.
            this.confidentialClient = ConfidentialClientApplicationBuilder.Create(settings.ClientId)
                                                                          .WithRedirectUri(RedirectUrl)
                                                                          .WithAuthority(AzureCloudInstance.AzurePublic, settings.TenantId, true) //AADv2
                                                                          .WithClientSecret(clientSecret)
                                                                          .Build();
            this.state = state;
            // Must follow the client build, because it hooks serialization into
            // confidentialClient.UserTokenCache.
            this.InitializeStore();
        }

        public string GetAuthorizationUrl()
        {
            var fetchUrl = confidentialClient.GetAuthorizationRequestUrl(Scopes).ExecuteAsync().Result;
            var url = fetchUrl.AbsoluteUri;
            // The entity's "type|id" state is appended to the query string by hand.
            url += $"&state={state}";  // Include state in the OAuth URL for continuity after auth
            return url;
        }

        /// <summary>
        /// False until MicrosoftTokenStore has written a changed cache back into the settings.
        /// </summary>
        public bool HasUpdatedToken => _store == null ? false : _store.HasUpdated;
      
        public void InitializeStore()
        {
            _store = new MicrosoftTokenStore(settings, persister);
            _store.EnableSerialization(confidentialClient.UserTokenCache);
        }

        public string AcquireTokenByAuthorizationCode(string code)
        {
            // The redeemed tokens go into the user token cache, which triggers MicrosoftTokenStore
            // to encrypt and save them.
            var token = confidentialClient.AcquireTokenByAuthorizationCode(Scopes, code).ExecuteAsync().Result.AccessToken;
            return token;
        }

        public string AquireXOAuthKey(string email)
        {
            // Only the first cached account is used, so the cache is expected to hold one account
            // per settings object.
            var account = confidentialClient.GetAccountsAsync().Result.FirstOrDefault();
            if(account == null)
            {
                throw new InvalidOperationException("Unable to get xoAuthKey - account token not found");
            }
            var tokenResult = confidentialClient.AcquireTokenSilent(Scopes, account).ExecuteAsync().Result;
            var tokenKey = tokenResult.AccessToken;
            // When no email is given, the cached account's username is used as the login identity
            // in the XOAUTH2 string.
            var key = MailBee.OAuth2.GetXOAuthKeyStatic(email ?? account.Username, tokenKey);
            return key;
        }

        public string AquireTokenSilently()
        {

            var account = confidentialClient.GetAccountsAsync().Result.FirstOrDefault();
            if(account == null)
            {
                throw new InvalidOperationException("Unable to get token silently - account token not found");
            }
            var tokenResult = confidentialClient.AcquireTokenSilent(Scopes, account).ExecuteAsync().Result;
            var token = tokenResult.AccessToken;
            return token;
        }

        public string AquireTokenForClient(string[] scopes)
        {
            // Gets an app-only token using the provider's Scopes. This does not go through the
            // user account cache.
            var token = confidentialClient.AcquireTokenForClient(Scopes).ExecuteAsync().Result.AccessToken;
            return token;
        }

        /// <summary>
        /// Does nothing for Microsoft 365; the cached tokens remain in TokenStore.
        /// </summary>
        public void DeleteAccount()
        {
            // Noop
        }
    }
}
