/*
 * Creates OAuth token providers for a mailbox, an SMTP server or the global configuration. Each
 * Create overload records what kind of entity it is and its id, then picks a Microsoft 365 or
 * Google provider based on the settings' OAuthProvider string. That entity kind and id are encoded
 * into a "type|id" state string, which every provider receives and which is used again after the
 * authorization redirect. The class also compares two sets of OAuth settings for changes and lists
 * the provider keys that CreateProvider accepts.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Mailer.OAuth.Stores;
using Solvalix.Gemini.Mailer.OAuth.TokenProviders;
using MailBee.Mime;
using MailBee.Security;
using MailBee.SmtpMail;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Mailer.OAuth
{
    public class OAuthTokenManager
    {
        /// <summary>
        /// Set by each Create call and read by BuildState, so the state describes the entity from
        /// the most recent Create on this instance.
        /// </summary>
        private int entityId;
        private string baseUrl;
        private string oauthType = "";

        public OAuthTokenManager(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>
        /// Produces state "Mailbox|&lt;id&gt;". The persister is only handed on to the Microsoft
        /// 365 provider.
        /// </summary>
        public ITokenProvider Create(EnquiryMailbox mailbox, Action<byte[]> persister)
        {
            oauthType = "Mailbox";
            this.entityId = mailbox.Id;
            return CreateProvider(mailbox, persister);
        }

        public ITokenProvider Create(EnquirySmtpServer smtp, Action<byte[]> persister)
        {
            oauthType = "SMTP";
            this.entityId = smtp.Id;
            return CreateProvider(smtp, persister);
        }

        /// <summary>
        /// The configuration has no entity id, so the state is always "CONFIG|0".
        /// </summary>
        public ITokenProvider Create(GeminiConfiguration config, Action<byte[]> persister)
        {
            oauthType = "CONFIG";
            this.entityId = 0;
            return CreateProvider(config, persister);
        }

        /// <summary>
        /// Any OAuthProvider value other than "M365" or "Google", including the empty "-- Select
        /// --" key, returns null. The Google provider gets no persister; its token store only
        /// writes into the settings' TokenStore property.
        /// </summary>
        private ITokenProvider CreateProvider(IOAuthSettings settings, Action<byte[]> persister)
        {
            ITokenProvider provider = null;
            switch(settings.OAuthProvider)
            {
                case "M365":
                    provider = new Microsoft365TokenProvider(settings, BuildState(), baseUrl, persister);
                    break;
                case "Google":
                    provider = new Solvalix.Gemini.Mailer.OAuth.TokenProviders.GoogleTokenProvider(settings, BuildState(), baseUrl);
                    break;
            }
            return provider;
        }

        /// <summary>
        /// Only Exchange-mode mailboxes are accepted. The mailbox itself serves as the OAuth
        /// settings, and the state comes from oauthType and entityId as last set by Create.
        /// </summary>
        public IEwsTokenProvider CreateEws(EnquiryMailbox mailbox)
        {
            if (mailbox.Mode != MailboxMode.Exchange)
            {
                throw new Exception("Cannot create EWS Token manager when the Mailbox Mode is not Exchange");
            }
            IEwsTokenProvider provider = new EwsTokenProvider(mailbox, BuildState(), baseUrl);
            return provider;
        }

        /// <summary>
        /// A missing previous value counts as changed, while a missing current value throws. The
        /// local below is true only when all seven fields match exactly, using ordinal string
        /// equality, so the method returns true as soon as any one of them differs.
        /// </summary>
        public static bool HasChanged(IOAuthSettings previous, IOAuthSettings current)
        {
            if (previous == null)
            {
                return true;
            }
            if (current == null)
            {
                throw new InvalidOperationException("Current Auth Settings cannot be null");
            }
            var changed = previous.ClientId == current.ClientId &&
                          previous.ClientSecret == current.ClientSecret &&
                          previous.DiscoveryUrl == current.DiscoveryUrl &&
                          previous.OAuthProvider == current.OAuthProvider &&
                          previous.Password == current.Password &&
                          previous.Scopes == current.Scopes &&
                          previous.TenantId == current.TenantId;

            return !changed;
        }
        /// <summary>
        /// Keys are the values stored in OAuthProvider and must match the switch cases in
        /// CreateProvider. Values are display labels, and the empty key is the unselected entry.
        /// </summary>
        public static Dictionary<string, string> GetSupportedProviders()
        {
            return new Dictionary<string, string>()
            {
                { "", "-- Select --" },
                { "M365", "Microsoft 365" },
                { "Google", "Google" }
            };
        }

        // Method to construct the state parameter
        private string BuildState()
        {
            // For example, SMTP server 12 gives "SMTP|12".
            return $"{oauthType}|{entityId}";
        }

    }
}
