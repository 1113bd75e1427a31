/*
 * Holds shared OAuth provider setup: it keeps the settings and state, builds the callback address
 * from the base URL, and splits the configured scopes.
 */
using Solvalix.Gemini.Commons.System;
using System;
using System.Collections.Generic;
using System.Security;

namespace Solvalix.Gemini.Mailer.OAuth.TokenProviders
{
    /// <summary>
    /// Base token provider, exposes properties for common configuration
    /// </summary>
    public abstract class BaseTokenProvider
    {
        protected readonly IOAuthSettings settings;
        private string state;
        public string RedirectUrl { get; private set; }

        public BaseTokenProvider(IOAuthSettings settings, string state, string baseUrl)
        {
            var redirect = baseUrl;
            // baseUrl should end with a slash, since the path is appended directly.
            RedirectUrl = redirect + "Admin/OAuthCallback";
            this.settings = settings;
            this.state = state;
        }

        public IEnumerable<string> Scopes
        {
            get
            {
                // Empty entries are dropped, so "a||b" gives a and b.
                return settings.Scopes.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
