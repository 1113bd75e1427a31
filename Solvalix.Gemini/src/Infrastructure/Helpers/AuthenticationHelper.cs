/*
 * Signs a user in by writing an encrypted forms-authentication cookie to the current response.
 */
using System;
using System.Web;
using System.Web.Security;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class AuthenticationHelper
    {
        public static void LogIn(User user, bool rememberMe)
        {
            // The ticket is version 1, named by the user's Id, and carries user.ToString() as user
            // data. It expires ten days after issue, and its persistent flag follows rememberMe.
            var ticket = new FormsAuthenticationTicket(1, user.Id.ToString(), DateTime.Now, DateTime.Now.AddDays(10),rememberMe, user.ToString());
            string encTicket = FormsAuthentication.Encrypt(ticket);
            var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);
                        
            // Without rememberMe no Expires is set, so the cookie lasts only for the browser
            // session.
            if (rememberMe)
            {
                authCookie.Expires = DateTime.Now.AddDays(30);                
            }

            // HttpContext.Current is used, so this must run inside a request.
            HttpContext.Current.Response.Cookies.Add(authCookie);
        }
    }
}
