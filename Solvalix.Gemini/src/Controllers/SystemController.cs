/*
 * Declares a controller that carries the same request-validation and no-caching attributes as the
 * projects controller but defines no actions.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using System.Web;
using System.Web.Mvc;


namespace Solvalix.Gemini.Controllers
{
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class SystemController : BaseController
    {
    }
}
