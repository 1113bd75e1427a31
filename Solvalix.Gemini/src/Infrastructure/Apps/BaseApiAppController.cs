/*
 * Abstract base for API app controllers. The constructor reads the first AppAttribute on the
 * runtime type, inherited ones included, and copies its identity fields into the App* properties.
 * Without such an attribute those properties keep their defaults.
 */
using System;
using System.Linq;
using System.Web.Routing;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Infrastructure.Apps
{
    /// <summary>
    /// Base app admin controller, use this to extend your app controller
    /// <para>This will enable security checks for administrators</para>
    /// </summary>
    public abstract class BaseApiAppController : BaseApiController
    {
        public String AppGuid { get; internal set; }

        public String AppControlGuid { get; internal set; }

        public String AppAuthor { get; internal set; }

        public String AppName { get; internal set; }

        public String AppDescription { get; internal set; }

        public String AppKey { get; internal set; }

        public String AppControlUrl { get; internal set; }

        public bool AppDebugMode { get; internal set; }

        public AppTypeEnum AppType { get; internal set; }

        private void InitializeAttributes()
        {
            // GetType() returns the concrete subclass, so the attribute read is the one on the
            // derived controller, not on this base.
            if (GetType().GetCustomAttributes(typeof(AppAttribute), true).FirstOrDefault() is AppAttribute attr)
            {
                AppGuid = attr.AppGuid;
                AppControlGuid = attr.AppControlGuid;
                AppAuthor = attr.AppAuthor;
                AppName = attr.AppName;
                AppDescription = attr.AppDescription;
                AppKey = attr.AppKey;
                AppControlUrl = attr.AppControlUrl;
                AppType = attr.AppType;
            }
        }

        public BaseApiAppController()
        {
            InitializeAttributes();
        }

        /// <summary>
        /// This does nothing here; subclasses override it to add their own routes.
        /// </summary>
        public virtual void RegisterRoutes(RouteCollection routes)
        {

        }
    }
}
