/*
 * Error pages: for 500 and 404 they try to recover the workspace (card) id from the request before
 * handing off to GoAway, and for 403 they render a view with a real 403 status code.
 */
using System;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini;

using Solvalix.Gemini.Infrastructure;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Controllers
{
    public class ErrorController : BaseController
    {
        public ActionResult Error500()
        {
            int workspace;

            // Only a positive workspace value is stored on the current card.
            if ((workspace = Request["workspace"].ToInt()) > 0)
                CurrentCard.Id = workspace;

            return GoAway("500");
        }

        public ActionResult Error404()
        {
            // Any failure while parsing the URL is swallowed, so the 404 still reaches GoAway.
            try
            {
                string url = this.Request.Url.ToString();

                int newProjectIndex;

                // 11 is the length of "/workspace/", so the id starts right after it. For
                // ".../workspace/42/items" the text up to the next '/' is "42"; for
                // ".../workspace/42" with no further slash, the rest of the URL is used.
                if ((newProjectIndex = url.IndexOf("/workspace", StringComparison.InvariantCultureIgnoreCase)) != -1)
                {
                    int projectIndex;

                    if ((projectIndex = url.IndexOf('/', newProjectIndex + 11)) != -1)
                        this.CurrentCard.Id = url.Substring(newProjectIndex + 11, projectIndex - newProjectIndex - 11).ToInt();
                    else if (url.Length > newProjectIndex + 11)
                        this.CurrentCard.Id = url.Substring(newProjectIndex + 11).ToInt();
                }
            }
            catch { }

            return GoAway(null);
        }

        public ActionResult Error403()
        {
            this.Response.StatusCode = 403;

            // Stop IIS from replacing this response with its own 403 page
            this.Response.TrySkipIisCustomErrors = true;

            return View();
        }
    }
}
