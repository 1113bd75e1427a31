/*
 * Exposes a single MVC action, Tour, that renders its default view with no model; any other
 * behaviour comes from BaseController.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Controllers
{
    public class HelpController : BaseController
    {

        public ActionResult Tour()
        {
            return View();
        }

    }
}
