// Stand-in for the old Auth0 .NET client and its ASP.NET session helper (not served by any package
// registry), written for this code base. The Auth0 service cannot be reached from this build, so
// exchanging a sign-in code fails with NotSupportedException, as an unreachable service fails the
// caller's request; no token or profile is ever made up.

namespace Auth0
{
    using System;
    using System.Collections.Generic;
    using System.IdentityModel.Services;

    public class TokenResult
    {
        public string AccessToken { get; set; }

        public string IdToken { get; set; }
    }

    public class UserProfile
    {
        public string UserId { get; set; }

        public string SUserId { get; set; }

        public string Name { get; set; }

        public string Nickname { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string Email { get; set; }

        public string Gender { get; set; }

        public string Picture { get; set; }
    }

    public class Auth0Client
    {
        private readonly string _domain;

        public Auth0Client(string domain, string clientId, string clientSecret)
        {
            _domain = domain;
        }

        public TokenResult ExchangeAuthorizationCodePerAccessToken(string code, string redirectUri)
        {
            throw new NotSupportedException(string.Format("Auth0 sign-in is not available: the service at '{0}' cannot be reached from this build.", _domain));
        }

        public UserProfile GetUserInfo(TokenResult token)
        {
            throw new NotSupportedException(string.Format("Auth0 sign-in is not available: the service at '{0}' cannot be reached from this build.", _domain));
        }
    }

    public static class SessionAuthenticationModuleExtensions
    {
        public static void CreateSessionCookie(this SessionAuthenticationModule module, IEnumerable<KeyValuePair<string, object>> user)
        {
            throw new NotSupportedException("Auth0 session cookies are not available in this build.");
        }
    }
}
