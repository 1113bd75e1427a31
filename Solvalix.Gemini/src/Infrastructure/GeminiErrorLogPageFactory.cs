/*
 * Restricts the ELMAH error log viewer to global administrators. The user data in the forms ticket
 * yields a user id, and the user is reloaded through the users service resolved from the
 * container. Only membership in the global administrators project group gets the base handler;
 * everyone else is redirected to the site root and receives no handler.
 */
using Solvalix.Gemini.Infrastructure.Managers;
using Elmah;
using System;
using System.Web;
using Unity;

namespace Solvalix.Gemini.Infrastructure
{
    public class GeminiErrorLogPageFactory : ErrorLogPageFactory
    {
        public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            if(context.User != null && context.User.Identity is System.Web.Security.FormsIdentity)
            {
                var user = new Solvalix.Gemini.Commons.Entity.User();

                try
                {
                    var userdata = ((System.Web.Security.FormsIdentity)context.User.Identity).Ticket.UserData;

                    user.FromString(userdata);
                }
                catch(Exception ex)
                {
                    Solvalix.Foundation.Utility.Logging.Logger.Log.Error(ex);
                }

                var users = GeminiApp.Container.Resolve<Gemini.Contracts.Business.IUsers>();

                user = users.Get(user.Id);
                
                var findgroup = user.GetProjectGroups().Find(g => g.ProjectGroupId == Commons.Constants.GlobalGroupAdministrators);

                var checkbool = findgroup == null ? false : true;
                
                if(checkbool)
                    return base.GetHandler(context, requestType, url, pathTranslated); // Allow sys admins into elmah viewer
            }

            context.Response.Redirect("~/");
            return null; //no access
        }
    }
}
