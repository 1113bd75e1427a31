/*
 * MVC controller factory that first tries the default lookup and, when that throws, falls back to
 * controllers registered in AppManager by name.
 */
using Solvalix.Gemini.Infrastructure.Apps;
using System;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Mvc;
using System.Web.Routing;

namespace Solvalix.Gemini.Infrastructure
{
    public class DynamicControllerFactory : DefaultControllerFactory
    {
        public override IController CreateController(RequestContext requestContext, string controllerName)
        {
            try
            {
                return base.CreateController(requestContext, controllerName);
            }
            catch (Exception)
            {
                if (AppManager.Instance.Controllers().ContainsKey(controllerName))
                {
                    // Created through its parameterless constructor; an unknown name rethrows the
                    // default factory's original exception.
                    return (IController)Activator.CreateInstance(AppManager.Instance.Controllers()[controllerName]);
                }
                throw;
            }
        }
    }
}
