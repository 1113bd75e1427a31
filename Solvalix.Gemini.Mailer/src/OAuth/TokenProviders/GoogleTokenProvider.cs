/*
 * Runs the Google OAuth authorization-code flow for one entity, keeping its tokens in a
 * GoogleTokenStore backed by the settings' TokenStore bytes. The state string doubles as the key
 * for the token in that store and as a state parameter added to the authorization URL. A typical
 * order is GetAuthorizationUrl, then AcquireTokenByAuthorizationCode with the returned code, then
 * AquireTokenSilently or AquireXOAuthKey on later runs, which reuse or refresh the stored token.
 * Every call blocks on Google's async API.
 */
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Mailer.OAuth.Stores;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using MailBee.Security;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Solvalix.Gemini.Mailer.OAuth.TokenProviders
{
    public class GoogleTokenProvider : BaseTokenProvider, ITokenProvider
    {
        private readonly string _state;
        private readonly GoogleTokenStore _store;
        private readonly GoogleAuthorizationCodeFlow _flow;

        public GoogleTokenProvider(IOAuthSettings settings, string state, string baseUrl) : base(settings, state, baseUrl)
        {
            // The client secret is stored encrypted in the settings and is decrypted once here for
            // the flow.
            var clientSecret = SecretsHelper.Decrypt(settings.ClientSecret, SecretsHelper.EncryptionKey);
            _state = state;
            _store = new GoogleTokenStore(settings);
            var initializer = new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = new ClientSecrets { ClientId = settings.ClientId, ClientSecret = clientSecret },
                Scopes = Scopes,
                DataStore = _store,
                UserDefinedQueryParams = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("state", _state) }
            };

            _flow = new GoogleAuthorizationCodeFlow(initializer);
        }

        /// <summary>
        /// Tokens are stored per state, for example "SMTP|12", so each entity has its own entry in
        /// the shared store.
        /// </summary>
        private string accountTokenId => _state;
        /// <summary>
        /// True once the flow has written a token into the store, meaning the settings' TokenStore
        /// should be saved.
        /// </summary>
        public bool HasUpdatedToken => _store != null && _store.HasUpdated;

        /// <summary>
        /// Exchanging the code also stores the token response under the state key. Without a
        /// refresh token the stored entry could not be renewed later, so the exchange is treated as
        /// failed.
        /// </summary>
        public string AcquireTokenByAuthorizationCode(string code)
        {
            var tokenResponse = _flow.ExchangeCodeForTokenAsync(accountTokenId, code, RedirectUrl, new CancellationToken()).Result;
            if (tokenResponse.RefreshToken == null)
            {
                throw new InvalidOperationException("No refresh token was provided by Google. Revoke access to Gemini 3rd party application in Google email control panel and retry");
            }
            return tokenResponse.AccessToken;
	    }

        public string AquireTokenForClient(string[] scopes)
        {
            return string.Empty; //Not used by Google. Only Microsoft.
        }

        public string AquireTokenSilently()
        {
            // Expects a token to have been stored already by an earlier code exchange.
            var token = _flow.LoadTokenAsync(accountTokenId, new CancellationToken()).Result;

            //Assuming 15 minutes is used for GoogleAuth (see Session 144) when server tasks automatically exchange Google refesh token for short lived access token
            if (token.IssuedUtc.AddSeconds(token.ExpiresInSeconds ?? 0) < DateTime.UtcNow.AddMinutes(15)) // Refresh token requested by Google for each smtp send & inbox check. Google throttles this at 250 refesh tokens per 24 hours and can create an out of memory condition which will degrade Gemini.
            {
                if (token.RefreshToken == null)
                {
                    throw new Exception("The Google authentication for " + settings.ClientId + " has expired and no refresh token available. Revoke permission in Google and re-save the mailbox/smtp in Gemini");
                }
                // The refreshed response is saved back to the store by the flow before its access
                // token is returned.
                var refreshResponse = _flow.RefreshTokenAsync(accountTokenId, token.RefreshToken, new CancellationToken()).Result;
                return refreshResponse.AccessToken;
            }
            return token.AccessToken;
        }

        /// <summary>
        /// Builds the XOAUTH2 SASL string that MailBee needs for SMTP or IMAP login, from the email
        /// address and an access token that is fresh or has just been refreshed.
        /// </summary>
        public string AquireXOAuthKey(string email)
        {
            var token = AquireTokenSilently();
            var key = MailBee.OAuth2.GetXOAuthKeyStatic(email, token);
            return key;
        }

        public string GetAuthorizationUrl()
        {
            var authorizationUrlBuilder = _flow.CreateAuthorizationCodeRequest(RedirectUrl);
            var authorizationCodeRequestUrl = authorizationUrlBuilder.Build();
            var Url = authorizationCodeRequestUrl.AbsoluteUri;
            return Url;
        }

        /// <summary>
        /// Empty because the store is already created in the constructor.
        /// </summary>
        public void InitializeStore()
        {
        }

        /// <summary>
        /// Revokes the stored access token. Any failure, such as having no stored token, is
        /// ignored, so calling this never throws.
        /// </summary>
        public void DeleteAccount()
        {
            try
            { 
                var token = _flow.LoadTokenAsync(accountTokenId, new CancellationToken()).Result;
                if (token != null) _flow.RevokeTokenAsync(accountTokenId, token.AccessToken,  new CancellationToken()).Wait();

            }catch(Exception)
            {
                // Token not found - fail silently
            }
        }
    }
}
