/*
 * Web API controller selector that keeps the default selection and, only when it throws, looks up
 * the route's controller name in AppManager's controller map and builds a descriptor for the
 * registered type.
 */
using Solvalix.Gemini.Infrastructure.Apps;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;


namespace Solvalix.Gemini.Infrastructure
{
    public class DynamicHttpControllerSelector : DefaultHttpControllerSelector
    {
        /// <summary>
        /// Kept because each fallback descriptor must be bound to the same configuration the
        /// selector serves.
        /// </summary>
        private readonly HttpConfiguration _configuration;

        public DynamicHttpControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            _configuration = configuration;
        }

        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            try
            {
                return base.SelectController(request);
            }
            catch (Exception)
            {
                var controller = GetApiController(request);
                if (controller == null)
                {
                    // No registered app controller matches either, so the original selection
                    // exception is rethrown with its stack.
                    throw;
                }

                return controller;
            }

        }

        private HttpControllerDescriptor GetApiController(HttpRequestMessage request)
        {
            var apiController = base.GetControllerName(request);

            if (AppManager.Instance.Controllers().ContainsKey(apiController))
            {
                return new HttpControllerDescriptor(_configuration, apiController, AppManager.Instance.Controllers()[apiController]);
            }

            return null;
        }
    }
}
