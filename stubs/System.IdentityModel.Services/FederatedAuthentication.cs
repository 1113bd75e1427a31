// Stand-in for the .NET Framework assembly System.IdentityModel.Services (Windows Identity
// Foundation's ASP.NET modules), which Mono does not ship; written for this code base with the
// members its callers use. The modules are found among the application's registered HTTP modules
// as in the framework (none are registered here, so both are null and the callers' federated
// sign-in stays off). WS-Federation sign-in and sign-out need token handling that Mono lacks, so
// they throw NotSupportedException, which the callers catch and log; the session module can still
// drop its session cookie.

namespace System.IdentityModel.Services
{
    using System.IdentityModel.Services.Configuration;
    using System.Web;

    public static class FederatedAuthentication
    {
        public static WSFederationAuthenticationModule WSFederationAuthenticationModule
        {
            get { return GetModule<WSFederationAuthenticationModule>(); }
        }

        public static SessionAuthenticationModule SessionAuthenticationModule
        {
            get { return GetModule<SessionAuthenticationModule>(); }
        }

        private static T GetModule<T>() where T : class, IHttpModule
        {
            var context = HttpContext.Current;

            if (context == null || context.ApplicationInstance == null)
            {
                return null;
            }

            var modules = context.ApplicationInstance.Modules;

            foreach (var key in modules.AllKeys)
            {
                var module = modules[key] as T;

                if (module != null)
                {
                    return module;
                }
            }

            return null;
        }
    }

    public abstract class HttpModuleBase : IHttpModule
    {
        public FederationConfiguration FederationConfiguration { get; set; }

        public void Init(HttpApplication context)
        {
            InitializePropertiesFromConfiguration();
            InitializeModule(context);
        }

        public virtual void Dispose()
        {
        }

        protected abstract void InitializeModule(HttpApplication context);

        protected abstract void InitializePropertiesFromConfiguration();
    }

    public class WSFederationAuthenticationModule : HttpModuleBase
    {
        public string Issuer { get; set; }

        public string Realm { get; set; }

        public bool RequireHttps { get; set; }

        public bool PassiveRedirectEnabled { get; set; }

        public static void FederatedSignOut(Uri signOutUrl, Uri replyUrl)
        {
            throw new NotSupportedException("WS-Federation sign-out is not available on this platform.");
        }

        public virtual void RedirectToIdentityProvider(string uniqueId, string returnUrl, bool persist)
        {
            throw new NotSupportedException("WS-Federation sign-in is not available on this platform.");
        }

        protected override void InitializeModule(HttpApplication context)
        {
        }

        protected override void InitializePropertiesFromConfiguration()
        {
        }
    }

    public class SessionAuthenticationModule : HttpModuleBase
    {
        private const string CookieName = "FedAuth";

        /// <summary>
        /// Expires the session cookie in the response.
        /// </summary>
        public void DeleteSessionTokenCookie()
        {
            var context = HttpContext.Current;

            if (context != null)
            {
                context.Response.Cookies.Add(new HttpCookie(CookieName, string.Empty) { Expires = DateTime.UtcNow.AddDays(-1), HttpOnly = true });
            }
        }

        public void SignOut()
        {
            DeleteSessionTokenCookie();
        }

        protected override void InitializeModule(HttpApplication context)
        {
        }

        protected override void InitializePropertiesFromConfiguration()
        {
        }
    }

    public abstract class CookieHandler
    {
        public bool RequireSsl { get; set; }

        public TimeSpan? PersistentSessionLifetime { get; set; }
    }

    public class ChunkedCookieHandler : CookieHandler
    {
    }
}

namespace System.IdentityModel.Services.Configuration
{
    using System.IdentityModel.Services;

    public class FederationConfiguration
    {
        public CookieHandler CookieHandler { get; set; }

        /// <summary>
        /// The framework types it takes (System.IdentityModel.Configuration) are missing from Mono too,
        /// so it is kept untyped.
        /// </summary>
        public object IdentityConfiguration { get; set; }
    }
}
