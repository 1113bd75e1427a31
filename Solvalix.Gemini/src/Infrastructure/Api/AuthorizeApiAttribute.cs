/*
 * Action filter that blocks API calls from users who are not signed in by answering 403 Forbidden,
 * while letting every OPTIONS request through.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using Solvalix.Gemini;

namespace Solvalix.Gemini.Infrastructure.Api
{
    //decorator attribute
    public class AuthorizeApiAttribute : AuthorizeAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // The as cast yields null for controllers that are not a BaseApiController, and those
            // requests are refused below.
            var controller = actionContext.ControllerContext.Controller as BaseApiController;

            if (actionContext.Request.Method == HttpMethod.Options)
                return;

            //if not logged in exit
            if (controller == null || !controller.IsAuthenticated)
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
        }

    }
}
