using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using FileHelper = Solvalix.Gemini.Infrastructure.Helpers.FileHelper;

namespace Solvalix.Gemini.Infrastructure.Apps
{
    /// <summary>
    /// Base app admin controller, use this to extend your app controller
    /// <para>This will enable security checks for administrators</para>
    /// </summary>
    public abstract class BaseAppController : BaseController
    {
        public abstract WidgetResult Show(IssueDto issue = null);
        public abstract WidgetResult Caption(IssueDto issue = null);
        
        public String AppGuid { get; internal set; }

        public String AppControlGuid { get; internal set; }

        public String AppAuthor { get; internal set; }

        public String AppName { get; internal set; }

        public String AppDescription { get; internal set; }

        public String AppKey { get; internal set; }

        public String AppControlUrl { get; internal set; }

        public bool AppDebugMode { get; internal set; }

        public AppTypeEnum AppType { get; internal set; }

        public bool AppVisibleToPortalUsers { get; internal set; }

        public bool AppRequiresViewPermissions { get; internal set; }
        
        public bool AppRequiresCreatePermissions { get; internal set; }

        public bool AppRequiresEditPermissions { get; internal set; }

        public bool AppRequiresDeletePermissions { get; internal set; }

        public string UnlicensedMessage
        {
            get { return "<a href='http://www.addons.example?app=1'>Add-on requires license</a>"; }
        }

        /// <summary>
        /// An empty view name becomes "&lt;action&gt;.cshtml". Every name is then resolved under
        /// ~/App_Data/apps/&lt;AppName made file-safe&gt;-&lt;AppGuid&gt;/views/. For example,
        /// AppName "My App" with guid g and action Index gives ".../My_App-g/views/Index.cshtml" if
        /// ToValidFileName replaces the space with "_".
        /// </summary>
        protected override ViewResult View(string viewName, string masterName, object model)
        {
            if (viewName.IsEmpty())
            {
                viewName = ControllerContext.RouteData.Values["action"] + ".cshtml";
            }

            if (viewName.HasValue())
            {
                // ../App_Data/apps/[guid]/views/name.cshtml
                viewName = "~/App_Data/apps/" + FileHelper.ToValidFileName(AppName, "_", "_") + '-' + AppGuid + "/views/" + viewName;
            }

            return base.View(viewName, masterName, model);
        }

        /// <summary>
        /// Reads app settings from class attributes. A single AppAttribute takes precedence.
        /// Without one, the separate App2Attribute subclasses set each value. The permission
        /// attributes are read in both cases.
        /// </summary>
        private void InitializeAttributes()
        {
            var attr = GetType().GetCustomAttributes(typeof(AppAttribute), true).FirstOrDefault() as AppAttribute;

            if (attr != null) 
            {
                AppGuid = attr.AppGuid;
                AppControlGuid = attr.AppControlGuid;
                AppAuthor = attr.AppAuthor;
                AppName = attr.AppName;
                AppDescription = attr.AppDescription;
                AppKey = attr.AppKey;
                AppControlUrl = attr.AppControlUrl;
                AppType = attr.AppType;
                AppIcon = attr.AppIcon;
            }
            else
            {
                var attrs = GetType().GetCustomAttributes(typeof(App2Attribute), true);

                foreach (App2Attribute attr2 in attrs)
                {
                    // With the separate attributes, if a type appears more than once, the last one
                    // enumerated wins. AppAttribute does not set AppVisibleToPortalUsers, but this
                    // branch does.
                    if (attr2 is AppGuidAttribute)
                    {
                        AppGuid = attr2.Value;
                    }
                    else if (attr2 is AppControlGuidAttribute)
                    {
                        AppControlGuid = attr2.Value;
                    }
                    else if (attr2 is AppAuthorAttribute)
                    {
                        AppAuthor = attr2.Value;
                    }
                    else if (attr2 is AppNameAttribute)
                    {
                        AppName = attr2.Value;
                    }
                    else if (attr2 is AppDescriptionAttribute)
                    {
                        AppDescription = attr2.Value;
                    }
                    else if (attr2 is AppKeyAttribute)
                    {
                        AppKey = attr2.Value;
                    }
                    else if (attr2 is AppControlUrlAttribute)
                    {
                        AppControlUrl = attr2.Value;
                    }
                    else if (attr2 is AppTypeAttribute)
                    {
                        AppType = ((AppTypeAttribute)attr2).Type;
                    }
                    else if (attr2 is AppVisibleToPortalUsersAttribute)
                    {
                        AppVisibleToPortalUsers = ((AppVisibleToPortalUsersAttribute)attr2).Visible;
                    }
                    else if (attr2 is AppIconAttribute)
                    {
                        AppIcon = attr2.Value;
                    }
                }
               
            }
            var viewPermAttr = GetType().GetCustomAttributes(typeof(AppRequiresViewPermissionAttribute), true).FirstOrDefault() as AppRequiresViewPermissionAttribute;

            if (viewPermAttr != null)
            {
                AppRequiresViewPermissions = viewPermAttr.Enabled;
            }

            var createPermAttr = GetType().GetCustomAttributes(typeof(AppRequiresCreatePermissionAttribute), true).FirstOrDefault() as AppRequiresCreatePermissionAttribute;

            if (createPermAttr != null)
            {
                AppRequiresCreatePermissions = createPermAttr.Enabled;
            }

            var editPermAttr = GetType().GetCustomAttributes(typeof(AppRequiresEditPermissionAttribute), true).FirstOrDefault() as AppRequiresEditPermissionAttribute;

            if (editPermAttr != null)
            {
                AppRequiresEditPermissions = editPermAttr.Enabled;
            }

            var deletePermAttr = GetType().GetCustomAttributes(typeof(AppRequiresDeletePermissionAttribute), true).FirstOrDefault() as AppRequiresDeletePermissionAttribute;

            if (deletePermAttr != null)
            {
                AppRequiresDeletePermissions = deletePermAttr.Enabled;
            }

            // Runs after both paths have been read. A Page app with no control URL makes the
            // constructor throw, so the controller cannot be created.
            if (AppType == AppTypeEnum.Page && AppControlUrl.IsEmpty())
            {
                throw new ArgumentException("Page app must have a populated control url attribute");
            }
        }

        /// <summary>
        /// Attributes are read on every construction, so a subclass sees the App properties filled
        /// in from its own constructor onward.
        /// </summary>
        public BaseAppController() : base()
        {
            InitializeAttributes();
        }

       public BaseAppController(BaseController source) : base(source)
        {
            InitializeAttributes();
        }

	   /// <summary>
	   /// Copies state from another controller into an instance that already exists, through the
	   /// base Initialize.
	   /// </summary>
	   public void ReInitialize(BaseController source)
	   {
		   Initialize(source);
	   }

        /// <summary>
        /// Returns True if any of the permission attributes are in use
        /// </summary>
        public bool AppRequiresPermissions
        {
            get
            {
                return (AppRequiresCreatePermissions || AppRequiresDeletePermissions || AppRequiresEditPermissions || AppRequiresViewPermissions);
            }
        }

        public string AppIcon { get; set; }

        /// <summary>
        /// A virtual method that is automatically called, override it in your app.
        /// In essence it allows your app to route to the version of the app that is running
        /// </summary>
        /// <param name="args"></param>
        public virtual void AppInitialize(WidgetArguments args) { }

        /// <summary>
        /// Override this to provide a configuration options view on the web tab, the title will come from the widget settings in getting started guide.
        /// </summary>
        public virtual WidgetResult Configuration() { return new WidgetResult { Success = false }; }

        /// <summary>
        /// Override this to provide  customized routes. Use controller name and action name in your routes e.g.
        /// url: "{controller}/{action}/{resource}/{id}"
        /// Any variables in the route definition will be populated in the UserContext.AppRouteArguments collection, for action methods to process
        /// 
        /// From BaseController:
        ///       <code>
        ///         routes.MapRoute(
        ///                    "{controller}_{action}", // Route name
        ///                    AppUrl + "/{action}/{resource}/{id}", // App route url
        ///                    new { controller = AppName, action = "index", resource = UrlParameter.Optional, id = UrlParameter.Optional }
        ///         );
        ///      </code>
        ///  extended:
        ///  
        /// Reference your controller class with the controller parameter e.g.
        /// <code>
        ///         url: "{controller}/{action}/{resource}/{id}",
        ///         defaults: new { controller = "ProjectAnalytics", action = "index", resource = UrlParameter.Optional, id = UrlParameter.Optional }
        /// </code>
        /// </summary>
        public virtual void RegisterRoutes(RouteCollection routes)
        {

        }
    }
}
