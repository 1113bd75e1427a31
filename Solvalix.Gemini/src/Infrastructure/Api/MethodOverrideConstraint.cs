using System;
using System.Web.Routing;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class MethodOverrideConstraint : IRouteConstraint
    {
        private string _httpMethod;

        public MethodOverrideConstraint(string httpMethod)
        {
            _httpMethod = httpMethod;
        }

        public bool Match(System.Web.HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // A direct GET never matches
            if (string.Compare(httpContext.Request.HttpMethod, "GET", StringComparison.InvariantCultureIgnoreCase) == 0)
                return false;

            // Return true if the direct HTTP method matches the 
            // constraint, so the framework handles the request directly.
            if (string.Compare(httpContext.Request.HttpMethod, _httpMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                return true;

            // Otherwise look for headers
            if (httpContext.Request.Headers != null && httpContext.Request.Headers.Count > 0)
            {
                bool hasHttpMethodOverrideHeader = false;
                string methodOverride = null;

                foreach (var key in httpContext.Request.Headers)
                {
                    if (string.Compare((string)key, "X-HTTP-Method-Override", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        hasHttpMethodOverrideHeader = true;
                        methodOverride = httpContext.Request.Headers[(string)key];
                        break;
                    }
                }

                // Match the HTTP method override against the constraint.
                if (hasHttpMethodOverrideHeader && !string.IsNullOrEmpty(methodOverride) &&
                    string.Compare(methodOverride, _httpMethod, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Use the overridden method as the request type
                    httpContext.Request.RequestType = methodOverride;
                    return true;
                }
            }

            return false;
        }
    }
}
