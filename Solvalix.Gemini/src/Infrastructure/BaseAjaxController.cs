/*
 * Makes controllers derived from this class answer every GoAway call with a JSON error response.
 */
using System.Web.Mvc;
using static Solvalix.Gemini.Commons.Constants;

namespace Solvalix.Gemini.Infrastructure
{
    public class BaseAjaxController : BaseController
    {
        public override ActionResult GoAway(string errorCode = null)
        {
            return JsonError();
        }
    }
}
