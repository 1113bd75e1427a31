using System.Web;
using Solvalix.Foundation.Data;

[assembly: PreApplicationStartMethod(typeof(SessionModule), "Register")]

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// Closes the request's session when the request ends. It registers itself when the web application
    /// starts, so the host's config file need not name it.
    /// </summary>
    public class SessionModule : IHttpModule
    {
        public static void Register()
        {
            HttpApplication.RegisterModule(typeof(SessionModule));
        }

        public void Init(HttpApplication application)
        {
            application.EndRequest += (sender, e) => new SessionManager().CloseSession();
        }

        public void Dispose()
        {
        }
    }
}
