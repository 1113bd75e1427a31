/*
 * Signs a user in under forms authentication by building an encrypted ticket for the given id and
 * adding it as the forms cookie on the current HTTP response.
 */
using System;
using System.Web;
using System.Web.Security;

namespace Solvalix.Foundation.Utility.Helpers
{
    public class AuthenticationHelper
    {
        public static void ConfigureUser (string uid, bool persist)
        {
            try
            {
                int cookieTimeoutInMinutes = 60;

                // A persistent sign-in lasts one year; otherwise it lasts 60 minutes from now,
                // e.g. 10:00 becomes 11:00.
                DateTime cookieExpiration = persist ? DateTime.Now.AddYears(1) : DateTime.Now.AddMinutes(cookieTimeoutInMinutes);

                //issue the ticket
                var ticket = new FormsAuthenticationTicket(
                    1,
                    uid,
                    DateTime.Now,
                    cookieExpiration,
                    persist,
                    string.Empty);

                var encryptedTicket = FormsAuthentication.Encrypt(ticket);
                var cookie = new HttpCookie(FormsAuthentication.FormsCookieName, encryptedTicket);
                cookie.Path = FormsAuthentication.FormsCookiePath;
                // Only a persistent cookie gets Expires; without it the browser drops the cookie
                // at the end of the session, while the ticket keeps its own expiry.
                if (persist)
                {
                    cookie.Expires = cookieExpiration;
                }

                HttpContext.Current.Response.Cookies.Add(cookie);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
