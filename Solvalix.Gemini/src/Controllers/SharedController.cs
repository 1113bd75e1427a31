/*
 * Index renders its default view; request validation is switched off and output caching is
 * disabled for every action here.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Solvalix.Gemini.Infrastructure;

namespace Solvalix.Gemini.Controllers
{
    [ValidateInput(false)]
	[OutputCache(Duration=0, NoStore=false, Location=System.Web.UI.OutputCacheLocation.None)]
    public class SharedController : BaseController
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
