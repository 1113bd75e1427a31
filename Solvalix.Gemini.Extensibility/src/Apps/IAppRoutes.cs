/*
 * Lets an app add its own routes to an ASP.NET RouteCollection.
 */
using System.Web.Routing;

namespace Solvalix.Gemini.Extensibility.Apps
{
    public interface IAppRoutes
    {
        void RegisterRoutes(RouteCollection routes);
    }
}
