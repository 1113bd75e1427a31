/*
 * Boots and runs the ASP.NET application: Application_Start builds a Unity container, installs MVC
 * and Web API resolvers, JSON formatting and message handlers, registers the route table, then
 * loads licensing and project templates. Init attaches request handlers to each pooled
 * HttpApplication instance: BeginRequest and EndRequest start and stop the profiler in debug mode,
 * and Error logs every failure before sending page requests to a 500 route. The static helpers
 * GeminiContext, Cache, UserContext, GetManager and LogManager all resolve through the static
 * Container, so they work only once GetUnityContainer has assigned it. Config and the licence
 * properties are static, so every request and every instance shares them, and RefreshConfig
 * replaces them together.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Security.Principal;
using System.Configuration;
using System.Security.Cryptography;
using System.Web.Http.Dependencies;
using System.Web.Http.Dispatcher;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using Unity;
using Unity.Resolution;
using Unity.Lifetime;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elmah;
using MvcMiniProfiler;

using Solvalix.Gemini.Api;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Logging;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts;
using Solvalix.Foundation.Commons.Extensions;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Infrastructure.Upgrades;


namespace Solvalix.Gemini
{
    using System.Data.SqlClient;
    using System.Linq.Expressions;
    using Solvalix.Gemini.Commons.Meta;
    using Solvalix.Gemini.Contracts.Data;

    /// <summary>
    /// Static members are shared by every HttpApplication instance ASP.NET creates for this
    /// application domain. Instance members are the event handlers, which Init attaches separately
    /// on each instance. Shared state such as Config, Container and GUID therefore lives in static
    /// properties, never in instance fields.
    /// </summary>
    public class GeminiApp : HttpApplication
    {
		/// <summary>
		/// The private setter limits assignment to this class. Application_Start assigns it from
		/// IConfiguration, and RefreshConfig assigns it later. It is read on every request by
		/// BeginRequest and EndRequest and by every context builder below, so it must be set before
		/// the first request arrives.
		/// </summary>
		public static GeminiConfiguration Config { get; private set; }

		public static bool IsMediumTrust { get; set; }

        /// <summary>
        /// Assigned at the end of GetUnityContainer, after every registration. Every static helper
        /// in the Manager, Users and Context Helper regions dereferences it. Calling one of them
        /// before Application_Start reaches that point dereferences a null container.
        /// </summary>
        public static IUnityContainer Container { get; private set; }
                
		/// <summary>
		/// GeminiLicense and LicenseSummary are always filled together by LoadLicensing. They are
		/// reloaded whenever RefreshConfig replaces the configuration. Between loads they hold
		/// whatever the last LicenseManager returned.
		/// </summary>
		public static Solvalix.Gemini.Models.GeminiLicenseStatus GeminiLicense { get; set; }
        public static Solvalix.Gemini.Commons.System.LicenseSummary LicenseSummary { get; set; }

		/// <summary>
		/// Application_End reads this value to delete this process's web node entry. It uses the
		/// default Guid string form: 36 characters with hyphens.
		/// </summary>
		public static string GUID { get; private set; } 

		/// <summary>
		/// Internal, so other code in this assembly can test whether start-up finished. Nothing in
		/// this class resets it to false, not even Application_End.
		/// </summary>
		internal static bool AppsInit { get; private set; } 

		#region Init

		/// <summary>
		/// Event handlers are attached per HttpApplication instance. ASP.NET creates several
		/// instances, so this runs more than once, unlike Application_Start.
		/// </summary>
		public override void Init()
		{
            // Instance methods are subscribed, so each pooled HttpApplication raises these events
            // on its own handlers. The handlers read shared data only through static properties
            // such as Config, which all instances see alike.
            AuthenticateRequest += ApplicationAuthenticateRequest;
            PostAuthenticateRequest += ApplicationPostAuthenticateRequest;
            BeginRequest += ApplicationBeginRequest;
            EndRequest += ApplicationEndRequest;
            // Error is raised for exceptions that escape the request pipeline. ApplicationError
            // logs the exception, then either leaves it set or clears it and redirects.
            Error += ApplicationError;
            
			base.Init();
		}

        /// <summary>
        /// ASP.NET finds Application_End and Application_Start by name, so renaming either method
        /// stops it from running. Application_End runs once when the application domain shuts down.
        /// </summary>
        protected void Application_End()
        {
            // Apps and navigation card processing are stopped before the web node entry is
            // removed.
            AppManager.Instance.Stop(true);
			Solvalix.Gemini.Infrastructure.Managers.NavigationCardsManager.Stop(true);

            // Removes this process's web node entry, keyed by the GUID made at start. Failures are
            // ignored so shutdown continues.
            try
            {
                // If Application_Start never reached the GUID assignment or the container build,
                // this call fails. The empty catch absorbs that failure as well, so shutdown still
                // completes.
                GetWebNode().Delete(GUID);
            }
            catch { }
        }

        #endregion

        #region App_Start

        /// <summary>
        /// Runs once per application domain, before any request is served. The order of the steps
        /// below is part of the contract. The container must come before Config, Config before
        /// routes and request handlers, and the container and Config before licensing and template
        /// import. Any exception here aborts the remaining steps and leaves AppsInit false.
        /// </summary>
        protected void Application_Start()
        {
            // Only the Razor engine is kept, so view lookup skips the WebForms engine. It finds views
            // in any letter case: the code names them both ways, and Mono's file system tells case apart.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new CaseInsensitiveRazorViewEngine());

			// A new id is made each time the application domain starts, identifying this process's
			// web node until Application_End.
			GUID = Guid.NewGuid().ToString();

			#region Initialise Gemini
			// Initialization runs once per application domain even if start-up code runs again.
			if (!Initializer.Initialized)
			{
				// Initialized is set only after Initialize returns. An exception here leaves the
				// flag false and skips everything else in Application_Start, including the
				// container build.
				Initializer.Initialize();

				Initializer.Initialized = true;
			}
			#endregion

			// The container must exist before the resolvers and Config below, and before the
			// static helpers used by licensing and template loading.
			var container = GetUnityContainer();
			
			// MVC asks this resolver for the controllers and other services it builds. It
			// therefore sees the same registrations, and the same per-request UserContext, as the
			// static helpers below.
			DependencyResolver.SetResolver(new UnityDependencyResolver(container));
   
			// IConfiguration is registered with ContainerControlledLifetimeManager, so this is the
			// single ConfigurationManager instance that every later resolve of IConfiguration
			// returns.
			IConfiguration configManager = container.Resolve<IConfiguration>();

			// Config is assigned here, before routes or handlers that read it are registered.
			Config = configManager.Get();
			
			// The Web API uses its own resolver, separate from the MVC one set above.
			GlobalConfiguration.Configuration.DependencyResolver = new UnityDependencyResolverApi(container);

			// Runs after the Web API resolver is set and before any route is registered. It adds
			// the message handlers and replaces the JSON formatter on the global
			// HttpConfiguration.
			ConfigureApi(GlobalConfiguration.Configuration);

			// Scans loaded assemblies for AreaRegistration subclasses and adds their routes to
			// RouteTable.Routes. Because this runs before RegisterRoutes, area routes are tested
			// ahead of every route in this file, including the 404 catch-all at its end.
			AreaRegistration.RegisterAllAreas(); 	

			// Custom controller selection is installed for both MVC and Web API.
			ControllerBuilder.Current.SetControllerFactory(new DynamicControllerFactory()); 
			// Replaces Web API's default controller selector in the global services collection.
			// The new selector receives the same configuration object it is being registered in.
			GlobalConfiguration.Configuration.Services.Replace(typeof(IHttpControllerSelector), new DynamicHttpControllerSelector(GlobalConfiguration.Configuration));
			
			RegisterGlobalFilters(GlobalFilters.Filters);

			// The last route RegisterRoutes adds is a "{*url}" catch-all that matches any path. A
			// route added to RouteTable.Routes after this call would never be reached.
			RegisterRoutes(RouteTable.Routes);

			#region Extensibility points
			ExtensibilityPoints.RegisterHandlers();
			#endregion

			// Licensing loads after the container and Config are ready.
			LoadLicensing();

			#region Project Templates
			// GeminiContext() needs the static Container assigned in GetUnityContainer.
			var templateImporter = new ProjectTemplateImporter(GeminiContext());
			templateImporter.LoadTemplates();
			#endregion

			#region App Manager
			// Registered with the hosting environment so it is notified when the host shuts down.
			HostingEnvironment.RegisterObject(AppManager.Instance);
			#endregion

            // Outbound HTTPS calls from this process may use TLS 1.0, 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Set last, so it is true only when every start-up step above has completed without
            // throwing.
            AppsInit = true;
        }
        #endregion

        #region Errors

        private void ApplicationError(object sender, EventArgs e)
		{
			var ctx = HttpContext.Current;
			// Discards any partial output already buffered, so it cannot mix with the error
			// handling that follows.
			ctx.Response.Clear();

			// Logging happens before the early returns, so every error is recorded whether or not
			// it is redirected.
			LogException(ctx.Server.GetLastError(), true);
            
			// Requests carrying X-Requested-With return before ClearError, so the error stays set
			// and the script caller gets a failure response instead of a redirect to an HTML page.
			if (Request.Headers["X-Requested-With"] != null)
                return;

            // Web API URLs ("/api" anywhere in the path) keep the error unhandled, for the same
            // reason as script requests. The match is a substring test, so any URL containing
            // "/api" is covered.
            if (Request.RawUrl.ToLower().Contains("/api"))
                return;
            
            // Export preparation requests are also left unredirected. Both the items and progress
            // export routes contain "/prepareexport".
            if (Request.RawUrl.ToLower().Contains("/prepareexport"))
                return;
			
			// Clearing the error here stops ASP.NET's own error page. From this point the request
			// always ends in a redirect.
			ctx.Server.ClearError();
			// Without this, IIS could replace the response with its own custom error page.
			ctx.Response.TrySkipIisCustomErrors = true;
		    
			try
			{
			    var workspaceIndex = ctx.Request.Url.ToString().IndexOf("workspace/", StringComparison.InvariantCultureIgnoreCase);
                
			    if (workspaceIndex != -1)
                {
                    // "workspace/" is 10 characters, so the id runs from just past it to the next
                    // '/'. For ".../workspace/42/items" this gives "42". If no '/' follows the id,
                    // IndexOf returns -1, the length goes negative and Substring throws. The catch
                    // below then falls through to the plain 500 redirect.
                    int workspaceId = ctx.Request.Url.ToString().Substring(workspaceIndex+10, ctx.Request.Url.ToString().IndexOf('/', workspaceIndex+10) - workspaceIndex - 10).ToInt();

                    // A workspace id of 0 falls through to the plain 500 page with no workspace
                    // parameter.
                    if (workspaceId != 0)
                    {
					    // The workspace-specific error page is used only when the failing request
					    // did not come from a dashboard page. From a dashboard, the user gets the
					    // plain 500 page.
					    if (ctx.Request.UrlReferrer == null || !ctx.Request.UrlReferrer.ToString().Contains("/dashboard", StringComparison.InvariantCultureIgnoreCase))
					    {
						    ctx.Response.Redirect("~/500?workspace=" + workspaceId);
						    return;
					    }
                    }
			    }
			}
			catch { }

            // Default target when no workspace id could be found, the id was 0, or parsing threw.
            ctx.Response.Redirect("~/500");
        }
        #endregion

        #region Filters

        /// <summary>
        /// Application_Start passes GlobalFilters.Filters, so any filter added here applies to
        /// every MVC controller action. It does not apply to Web API controllers, which use their
        /// own filter collection on HttpConfiguration.
        /// </summary>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Add any filters that should be applied for all controllers here
        }
        #endregion

        #region Routes
        /// <summary>
        /// Route order carries the whole meaning of this method, because the first match wins. The
        /// order is: ignore rules, MVC page and Ajax routes, Web API routes, Breeze and CORS
        /// routes, error pages, detail panes, the root login page, and finally the 404 catch-all. A
        /// new route belongs just above the first existing pattern that would also match its URL.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // With this set, requests for files that physically exist also pass through routing.
            // That is why the static file patterns below must be ignored explicitly; otherwise
            // they would reach the 404 catch-all.
            routes.RouteExistingFiles = true;

            // Handler URLs ending in .axd, with any trailing path, skip MVC, so their registered
            // HTTP handlers serve them. Without this rule, RouteExistingFiles would send them into
            // the 404 catch-all.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("errors.axd");
            // Each {file} pattern covers a single segment. "readme.txt" at the root is ignored,
            // but "docs/readme.txt" has two segments, so it is not ignored and reaches the
            // catch-all.
            routes.IgnoreRoute("{file}.txt");
			routes.IgnoreRoute("{file}.htm");
			routes.IgnoreRoute("{file}.html");
			routes.IgnoreRoute("{file}.xml");
			// Matches favicon.ico or favicon.gif in any folder and in either letter case.
			routes.IgnoreRoute("{*favicon}", new { favicon = @"(.*/)?favicon.([iI][cC][oO]|[gG][iI][fF])(/.*)?" });
			routes.IgnoreRoute("favicon.ico");
			// Static assets are served directly and never reach a controller.
			routes.IgnoreRoute("Assets/{*pathInfo}");
		    // Everything under the .well-known folder bypasses routing, whatever the depth,
		    // because of the trailing {*pathInfo}.
		    routes.IgnoreRoute(".well-known/{*pathInfo}");



			#region Account

			// Routes are tested in the order added and the first match wins. A new route must go
			// above any more general pattern that would also match its URL.
			routes.MapRoute(null, "account/openid", new { controller = "Account", action = "OpenIdLogon" });
			routes.MapRoute(null, "account/oauth2", new { controller = "Account", action = "OAuthResponse" });
            routes.MapRoute(null, "account/login", new { controller = "Account", action = "Login" });
			routes.MapRoute(null, "account/loginwait", new { controller = "Account", action = "LoginWait" });
			routes.MapRoute(null, "account/registerfb", new { controller = "Account", action = "RegisterFB" });
            routes.MapRoute(null, "account/logout", new { controller = "Account", action = "Logout" });
            routes.MapRoute(null, "account/register", new { controller = "Account", action = "Register" });
            routes.MapRoute(null, "account/profile", new { controller = "AjaxAccount", action = "UserProfile" });
			routes.MapRoute(null, "account/apikey", new { controller = "AjaxAccount", action = "GenerateApiKey" });
            // DoNotFetchImage is an optional last segment, so both "account/picture/5" and
            // "account/picture/5/true" reach GetPicture. {id} carries no constraint here, so any
            // text is accepted as the id.
            routes.MapRoute(null, "account/picture/{id}/{DoNotFetchImage}", new { controller = "Account", action = "GetPicture", DoNotFetchImage = UrlParameter.Optional});
            // The bare "dashboard" route is added before "dashboard/getprojectsforlabel". It does
            // not capture that URL, because a literal pattern matches only the exact segment
            // count.
            routes.MapRoute(null, "dashboard", new { controller = "Account", action = "Dashboard" }); 
			// Neither segment before "dashboard" is constrained. Any two leading segments followed
			// by "dashboard", such as "workspace/7/dashboard", open the same Dashboard action as
			// the bare "dashboard" URL.
			routes.MapRoute(null, "{container}/{id}/dashboard", new { controller = "Account", action = "Dashboard" });
			routes.MapRoute(null, "dashboard/getprojectsforlabel", new { controller = "AjaxAccount", action = "GetProjectViewForLabel" });
            routes.MapRoute(null, "account/actions", new { controller = "AjaxAccount", action = "GetUserActions" });
			routes.MapRoute(null, "account/password/reminder", new { controller = "Account", action = "ForgotPassword" });
			routes.MapRoute(null, "account/password/reset", new { controller = "Account", action = "ResetPassword" });
            // "account/password" is one segment shorter than the reminder and reset forms. A
            // literal pattern matches only its own segment count, so these three routes cannot
            // take each other's URLs, whatever their order.
            routes.MapRoute(null, "account/password", new { controller = "Account", action = "Password" });
            routes.MapRoute(null, "account/auth0login", new { controller = "Account", action = "Auth0Login" });
            routes.MapRoute(null, "account/multifactorauth", new { controller = "Account", action = "MultifactorAuth" });
            #endregion

            #region Items

            // The id constraint accepts an optional minus sign followed by 1 to 10 digits, for
            // example "-3" or "1234567890". Anything else skips the route and routing moves on.
            routes.MapRoute(null, "{container}/{id}/items/importdatap/popup", new { controller = "AjaxItems", action = "ImportDataPopup" }, new { id = @"-{0,1}\d{1,10}" });
			// In these routes {container} is unconstrained, so "project/12/items/importdata" and
			// "workspace/-1/items/importdata" both match. Routing anchors the id regex to the
			// whole segment, so "12a" fails the constraint and routing moves on to later routes.
			routes.MapRoute(null, "{container}/{id}/items/importdata", new {controller = "AjaxItems", action = "ImportData" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/getimportdatafields", new { controller = "AjaxItems", action = "GetImportDataFields" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/prepareexport", new { controller = "Items", action = "PrepareExport" }, new { id = @"-{0,1}\d{1,10}" });
            routes.MapRoute(null, "{container}/{id}/items/prepareexportxlsx", new { controller = "Items", action = "PrepareExportXlsx" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/fetchdependants", new { controller = "AjaxItems", action = "FetchDependants" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/resequence", new { controller = "AjaxItems", action = "SequenceIssue" }, new { id = @"-{0,1}\d{1,10}" });
			// Page numbers must be 1 to 10 digits with no sign.
			routes.MapRoute(null, "{container}/{id}/items/page/{page}", new { controller = "AjaxItems", action = "GetPage" }, new { id = @"-{0,1}\d{1,10}", page = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/executefilter", new { controller = "AjaxItems", action = "ExecuteFilter" }, new { id = @"-{0,1}\d{1,10}" });
            routes.MapRoute(null, "{container}/{id}/items/filteredprojectchanged", new { controller = "AjaxItems", action = "ProjectChanged" }, new { id = @"-{0,1}\d{1,10}" });
            routes.MapRoute(null, "{container}/{id}/items/newfilterbox", new { controller = "AjaxItems", action = "NewFilterBox" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/reordercolumns", new { controller = "AjaxItems", action = "ReorderGridColumns" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/getcolumns", new { controller = "AjaxItems", action = "GetGridColumns" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/setcolumns", new { controller = "AjaxItems", action = "SetGridColumns" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/refreshrow", new { controller = "AjaxItems", action = "RefreshRow" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/splitviewchange", new { controller = "AjaxItems", action = "SplitViewChange" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/slatime", new { controller = "AjaxItems", action = "SLATime" }, new { id = @"-{0,1}\d{1,10}" });
			// This route has no id constraint, unlike its neighbours, so any id text reaches the
			// Items page. pageType is an optional default only.
			routes.MapRoute(null, "{container}/{id}/items", new { controller = "Items", action = "Items", pageType = UrlParameter.Optional }); 
            routes.MapRoute(null, "{container}/{id}/bulk/delete", new { controller = "AjaxItems", action = "BulkDelete" }, new { id = @"-{0,1}\d{1,10}" });
			// {action} here comes from the URL. The "Save" default applies only when the segment
			// is absent, which this pattern never allows, so the last segment always picks the
			// action.
			routes.MapRoute(null, "{container}/{id}/items/dump/{action}", new { controller = "AjaxItems", action = "Save" }, new { id = @"-{0,1}\d{1,10}" });
            routes.MapRoute(null, "{container}/{id}/bulk/save", new { controller = "AjaxItems", action = "SaveBulkUpdate" }, new { id = @"-{0,1}\d{1,10}" });
            // The bare "bulk" route has one segment fewer than "bulk/delete" and "bulk/save", so
            // it cannot capture them. The three routes keep their meaning in any order.
            routes.MapRoute(null, "{container}/{id}/bulk", new { controller = "AjaxItems", action = "BulkUpdate" }, new { id = @"-{0,1}\d{1,10}" });
			
			// Only issueid is checked as digits. appid, controlid and appaction pass through as
			// any text. The URL must supply all four values, since none has a default.
			routes.MapRoute(null, "issue/apps/submit/popup/{issueid}/{appid}/{controlid}/{appaction}", new { controller = "AjaxItem", action = "SubmitAppPanePopup" }, new { issueid = @"\d{1,10}"  }); 

			#endregion

			#region Items - Issue Comments

			routes.MapRoute(null, "{container}/{id}/item/comments", new { controller = "AjaxItem", action = "GetComments" }, new { id = @"-{0,1}\d{1,10}" });

			#endregion

			#region Items - Issues/Customfields

			// issueid is checked with no sign allowed, unlike id. A URL such as
			// "project/5/item/-3/customfield/attachment" therefore matches no route in this group.
			routes.MapRoute(null, "{container}/{id}/item/{issueid}/customfield/attachment", new { controller = "AjaxItem", action = "DownloadCustomFieldAttachment" }, new { id = @"-{0,1}\d{1,10}",issueid = @"\d{1,10}" });
			
			#endregion

			#region Items - Issue Attachments

			routes.MapRoute(null, "{container}/{id}/item/attachment/preview", new {controller = "AjaxItem", action = "ImagePreview" }, new { id = @"-{0,1}\d{1,10}" });
			// Width and height are optional; only width carries a digit constraint here.
			routes.MapRoute(null, "project/{projectcode}/{projectid}/item/{issueid2}/{fileid}/{width}/{height}", new { controller = "AjaxItem", action = "ImagePreview", width = UrlParameter.Optional, height = UrlParameter.Optional }, new { issueid2 = @"\d{1,10}", fileid = @"\d{1,10}", width = @"\d{1,10}" });
          
			routes.MapRoute(null, "{container}/{id}/item/attachment", new { controller = "AjaxItem", action = "DownloadAttachment" }, new { id = @"-{0,1}\d{1,10}" });
			
			#endregion

			#region Items - Issue/Item

			// "grid", "FilterNavigator" and "CommentMeta" can never be read as an issue id,
			// because the {issueid} route below requires digits. Literal segments match without
			// regard to letter case, so "item/filternavigator" also reaches GetFilterNavigator.
			routes.MapRoute(null, "{container}/{id}/item/grid", new { controller = "Item", action = "GridView" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/FilterNavigator", new { controller = "AjaxItem", action = "GetFilterNavigator" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/CommentMeta", new { controller = "AjaxItem", action = "GetCommentMetaData" }, new { id = @"-{0,1}\d{1,10}" });
			// Because issueid must be digits, literal segments such as "uploadattachment" or
			// "attachments" fail this route and reach the routes below it.
			routes.MapRoute(null, "{container}/{id}/item/{issueid}", new { controller = "Item", action = "Item" }, new { issueid = @"\d{1,10}", id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/uploadattachment", new { controller = "AjaxItem", action = "UploadAttachment" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/attachments", new { controller = "AjaxItem", action = "GetAttachments" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deleteattachment", new { controller = "AjaxItem", action = "DeleteAttachment" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/addcomment", new { controller = "AjaxItem", action = "AddComment" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/editcommenteditor/popup", new { controller = "AjaxItem", action = "GetCommentsEditorPopup" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/updatecomment", new { controller = "AjaxItem", action = "UpdateComment" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deletecomment", new { controller = "AjaxItem", action = "DeleteComment" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/edittimeentry/popup", new { controller = "AjaxItem", action = "GetTimeEntryPopup" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/addtimeentry", new { controller = "AjaxItem", action = "AddTimeEntry" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deletetimeentry", new { controller = "AjaxItem", action = "DeleteTimeEntry" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/editsourcecontrol/popup", new { controller = "AjaxItem", action = "GetSourceControlPopup" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/addsourcecontrol", new { controller = "AjaxItem", action = "AddSourceControl" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deletesourcecontrol", new { controller = "AjaxItem", action = "DeleteSourceControl" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/getissuesdropdown", new { controller = "AjaxItem", action = "GetIssueDropdown" }, new { id = @"-{0,1}\d{1,10}" });
			// The dependency routes use "items" in the URL yet go to the AjaxItem controller, like
			// the "item" routes around them. Changing the URL segment here would not change the
			// controller.
			routes.MapRoute(null, "{container}/{id}/items/adddependency", new { controller = "AjaxItem", action = "AddDependency" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/deletedependency", new { controller = "AjaxItem", action = "DeleteDependency" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/items/renderdependencies", new { controller = "AjaxItem", action = "RenderDependencies" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/addlink", new { controller = "AjaxItem", action = "AddLink" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deletelink", new { controller = "AjaxItem", action = "DeleteLink" }, new { id = @"-{0,1}\d{1,10}" });
			
			// Sits among the item routes but is bound to AjaxAccount. It keeps the numeric
			// {container}/{id} prefix so the page's current container stays in the URL.
			routes.MapRoute(null, "{container}/{id}/account/getusersdropdown", new { controller = "AjaxAccount", action = "GetUsersDropdown" }, new { id = @"-{0,1}\d{1,10}" });
			// The longer watcher form with a user id comes first. The shorter form without one is
			// added after the delete route.
			routes.MapRoute(null, "{container}/{id}/item/addwatcher/{issueid}/{userid}", new { controller = "AjaxItem", action = "AddWatcher" }, new { id = @"-{0,1}\d{1,10}", issueid = @"\d{1,10}", userid = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deletewatcher", new { controller = "AjaxItem", action = "DeleteWatcher" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/addwatcher/{issueid}", new { controller = "AjaxItem", action = "AddWatcher" }, new { id = @"-{0,1}\d{1,10}", issueid = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/deleteissue", new { controller = "AjaxItem", action = "DeleteIssue" }, new { id = @"-{0,1}\d{1,10}" });
			// addwatchers and togglepins carry no id constraint, unlike their neighbours, so a
			// non-numeric id such as "workspace/abc/item/addwatchers" still reaches the action.
			routes.MapRoute(null, "{container}/{id}/item/addwatchers", new { controller = "AjaxItem", action = "AddWatchers" });
			// itemid must be digits. "togglepin/abc" fails this route and falls through to later
			// routes, which end in the 404 catch-all.
			routes.MapRoute(null, "{container}/{id}/item/togglepin/{itemid}", new { controller = "AjaxItem", action = "TogglePin" }, new { id = @"-{0,1}\d{1,10}", itemid = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/togglepins", new { controller = "AjaxItem", action = "TogglePins" });
			routes.MapRoute(null, "{container}/{id}/item/copy/popup", new { controller = "AjaxItem", action = "CopyIssuePopup" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/copy", new { controller = "AjaxItem", action = "CopyIssue" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/vote/{issueid}", new { controller = "AjaxItem", action = "VoteIssue" }, new { id = @"-{0,1}\d{1,10}", issueid = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/templatedcontent", new { controller = "AjaxItem", action = "GetTemplatedContent" }, new { id = @"-{0,1}\d{1,10}" });
            // cascade and user/action/addetails have no constraints at all. Any two leading
            // segments followed by these literals reach AjaxItem.
            routes.MapRoute(null, "{container}/{id}/cascade", new { controller = "AjaxItem", action = "GetCascadeData" });
            routes.MapRoute(null, "{container}/{id}/user/action/addetails", new { controller = "AjaxItem", action = "GetUserADDetails" });
            
			routes.MapRoute(null, "{container}/{id}/item/gettemplatedcontentlist/{projectid}", new { controller = "AjaxItem", action = "GetTemplatedContentList" }, new { id = @"-{0,1}\d{1,10}", projectid = @"\d{1,10}" });
			// The constraint key is "templateId" while the segment is "{templateid}". Route value
			// lookups are case-insensitive, so both refer to the same value.
			routes.MapRoute(null, "{container}/{id}/item/gettemplatedcontent/{projectid}/{templateid}", new { controller = "AjaxItem", action = "GetTemplatedContent" }, new { id = @"-{0,1}\d{1,10}", projectid = @"\d{1,10}", templateId = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/viewing", new { controller = "AjaxItem", action = "RegisterViewing" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/getviewing", new { controller = "AjaxItem", action = "GetViewing" }, new { id = @"-{0,1}\d{1,10}" });
			
			#endregion

			#region Items - Progress

            // Changelog and roadmap export both route to the same PrepareExport action. {option}
            // is passed through unconstrained.
            routes.MapRoute(null, "project/{projectcode}/{projectid}/progress/changelog/prepareexport/{versionid}/{option}", new { controller = "Progress", action = "PrepareExport" }, new { projectid = @"\d{1,10}", versionid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/progress/roadmap/prepareexport/{versionid}/{option}", new { controller = "Progress", action = "PrepareExport" }, new { projectid = @"\d{1,10}", versionid = @"\d{1,10}" });
			// "burndown/filter" is added before "burndown/{versionId}". Otherwise the literal
			// "filter" would be taken as a version id and sent to the Burndown page.
			routes.MapRoute(null, "{container}/{id}/progress/burndown/filter", new { controller = "AjaxProgress", action = "Filter" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/progress/burndown", new { controller = "Progress", action = "DefaultBurndown" }, new { id = @"-{0,1}\d{1,10}" });
            // versionId is unconstrained here, so "roadmap/latest" still reaches Roadmap. Only
            // projectid is checked as digits.
            routes.MapRoute(null, "project/{projectcode}/{projectid}/progress/roadmap/{versionId}", new { controller = "Progress", action = "Roadmap" }, new { projectid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/progress/changelog/{versionId}", new { controller = "Progress", action = "ChangeLog" }, new { projectid = @"\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/progress/burndown/{versionId}", new { controller = "Progress", action = "Burndown" }, new { id = @"-{0,1}\d{1,10}" });
			// The longer burndown form takes days and an hour value after the version. The shorter
			// form above matches only when exactly one segment follows "burndown".
			routes.MapRoute(null, "{container}/{id}/progress/burndown/{versionId}/{days}/{itemhour}", new { controller = "Progress", action = "Burndown" }, new { id = @"-{0,1}\d{1,10}" });
			#endregion

			#region Items - Activity

            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity/overdue", new { controller = "Activity", action = "Overdue"}, new { projectid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity/due-today", new { controller = "Activity", action = "DueToday" }, new { projectid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity/due-tomorrow", new { controller = "Activity", action = "DueTomorrow" }, new { projectid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity/closed-recently", new { controller = "Activity", action = "ClosedRecently" }, new { projectid = @"\d{1,10}" });
            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity/opened-recently", new { controller = "Activity", action = "OpenedRecently" }, new { projectid = @"\d{1,10}" });
            // The bare "activity" route has one segment fewer than the overdue, due-today,
            // due-tomorrow, closed-recently and opened-recently forms. Each URL can match only one
            // of them, whatever their order.
            routes.MapRoute(null, "project/{projectcode}/{projectid}/activity", new { controller = "Activity", action = "Activity" }, new { projectid = @"\d{1,10}" });
			
			routes.MapRoute(null, "{container}/{id}/timeline", new { controller = "Activity", action = "Timeline" }, new { id = @"-{0,1}\d{1,10}" });
			// The page itself goes to the Activity controller, while "timeline/fetch" goes to
			// AjaxActivity. Their segment counts differ, so neither captures the other.
			routes.MapRoute(null, "{container}/{id}/timeline/fetch", new { controller = "AjaxActivity", action = "Timeline" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/calendar", new { controller = "Activity", action = "Calendar" }, new { id = @"-{0,1}\d{1,10}" });
			// The literal "fetch" route is added before the {action} route, so "calendar/fetch"
			// goes to Dummy rather than to an action named "fetch".
			routes.MapRoute(null, "{container}/{id}/calendar/fetch/", new { controller = "AjaxActivity", action = "Dummy" }, new { id = @"-{0,1}\d{1,10}" });
			// {action} comes from the URL. "Gantt" applies only when the segment is empty, and the
			// trailing slash is optional in matching.
			routes.MapRoute(null, "{container}/{id}/calendar/{action}/", new { controller = "AjaxActivity", action = "Gantt" }, new { id = @"-{0,1}\d{1,10}" });
			#endregion

			#region Items - Planner/Board

			// The board page is served by the Planner controller. Every sub-path under "board"
			// goes to AjaxPlanner, and each has a fixed literal ending.
			routes.MapRoute(null, "{container}/{id}/board", new { controller = "Planner", action = "Planner" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/add", new { controller = "AjaxPlanner", action = "AddCard" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/delete", new { controller = "AjaxPlanner", action = "DeleteCard" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/pagecell", new { controller = "AjaxPlanner", action = "PageCell" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/refresh", new { controller = "AjaxPlanner", action = "RefreshCell" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/resequence", new { controller = "AjaxPlanner", action = "Resequence" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/update", new { controller = "AjaxPlanner", action = "Update" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/options", new { controller = "AjaxPlanner", action = "Options" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/board/celldetails", new { controller = "AjaxPlanner", action = "CellDetails" }, new { id = @"-{0,1}\d{1,10}" });
			#endregion

			#region Nav - Workspaces

			// None of the navigation action routes constrain {id}. Workspace ids, negative numbers
			// and plain text all match, and the actions receive id as route text.
			routes.MapRoute(null, "{container}/{id}/action/add", new { controller = "AjaxAppNav", action = "AddNavigationCard" });
			// "action/delete/show" is one segment longer than "action/delete", so the two are kept
			// apart by length and each reaches its own action.
			routes.MapRoute(null, "{container}/{id}/action/delete/show", new { controller = "AjaxAppNav", action = "DeleteWorkspace" });
			routes.MapRoute(null, "{container}/{id}/action/delete", new { controller = "AjaxAppNav", action = "DeleteNavigationCard" });		
			routes.MapRoute(null, "{container}/{id}/action/sort", new { controller = "AjaxAppNav", action = "SortCards" });
			routes.MapRoute(null, "{container}/{id}/action/default", new { controller = "AjaxAppNav", action = "SetDefault" });
			routes.MapRoute(null, "{container}/{id}/action/clearcount", new { controller = "AjaxAppNav", action = "ClearBadgeCount" });
            routes.MapRoute(null, "{container}/{id}/action/clearchatcount", new { controller = "AjaxAppNav", action = "ClearChatCount" });
            routes.MapRoute(null, "{container}/{id}/action/fetch", new { controller = "AjaxAppNav", action = "FetchCards" });
			routes.MapRoute(null, "{container}/{id}/action/duplicate", new { controller = "AjaxAppNav", action = "DuplicateNavigationCard" });
            routes.MapRoute(null, "{container}/{id}/action/update", new { controller = "AjaxAppNav", action = "UpdateNavigationCard" });
			routes.MapRoute(null, "{container}/{id}/action/updatestate", new { controller = "AjaxAppNav", action = "UpdateNavigationCardState" });
            routes.MapRoute(null, "{container}/{id}/action/new", new { controller = "AjaxAppNav", action = "NewWorkspace" });
			routes.MapRoute(null, "{container}/{id}/action/updatecard", new { controller = "AjaxAppNav", action = "UpdateAppNavCard" });
			routes.MapRoute(null, "{container}/{id}/action/updatedashboardstate", new { controller = "AjaxAppNav", action = "UpdateDashboardState" });
			routes.MapRoute(null, "{container}/{id}/action/clearitems", new { controller = "AjaxAppNav", action = "ClearItems" });
			routes.MapRoute(null, "{container}/{id}/action/emailitems", new { controller = "AjaxAppNav", action = "EmailItems" });
			routes.MapRoute(null, "{container}/{id}/action/followitems", new { controller = "AjaxAppNav", action = "FollowItems" });
			routes.MapRoute(null, "{container}/{id}/action/sendreport", new { controller = "AjaxAppNav", action = "SendReport" });
			routes.MapRoute(null, "{container}/{id}/action/edit", new { controller = "AjaxAppNav", action = "EditWorkspace" });
			routes.MapRoute(null, "{container}/{id}/action/finduser", new { controller = "AjaxAppNav", action = "FindUser" });
			

			#endregion

			#region Items - Print to pdf (headless)
			// The pattern has no {url} segment, so the url default only reserves the name. Any url
			// argument must come from the query string or the form, where MVC binding looks next.
			routes.MapRoute(null, "pdf/print", new { controller = "pdf", action = "Print", url = UrlParameter.Optional });
			routes.MapRoute(null, "pdf/printportrait", new { controller = "pdf", action = "PrintPortrait", url = UrlParameter.Optional });
			#endregion

			#region Projects

			// "wizard/save" goes to the Projects controller and bare "wizard" to AjaxProjects.
			// Both call an action named Wizard, on different controllers.
			routes.MapRoute(null, "{container}/{id}/wizard/save", new { controller = "Projects", action = "Wizard" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/wizard", new { controller = "AjaxProjects", action = "Wizard" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/projectpermissions", new { controller = "AjaxProjects", action = "GetPermissions" }, new { id = @"-{0,1}\d{1,10}" });
            // {controlid} is unconstrained, so any text reaches GetCustom.
            routes.MapRoute(null, "{container}/{id}/custom/{controlid}", new { controller = "Projects", action = "GetCustom" }, new {  id = @"-{0,1}\d{1,10}" });
            // Both the app key and the app URL segment are passed through unconstrained.
            routes.MapRoute(null, "{container}/{id}/app/{appkey}/{appurl}", new { controller = "Projects", action = "GetCustomNew" }, new { id = @"-{0,1}\d{1,10}" });

            #region Projects - Project Documents

            // {id} with the container "project" makes the project the current one (BaseController.Initialize), as the
            // document actions read it; the page's own actions (LoadTree … SaveDescription) go by {action}.
            routes.MapRoute(null, "project/{projectcode}/{id}/documents/download/{fileId}", new { controller = "AjaxProjects", action = "download", container = "project" }, new { id = @"\d{1,10}" , fileId = @"\d{1,10}"});
            routes.MapRoute(null, "project/{projectcode}/{id}/documents/", new { controller = "Projects", action = "Documents", container = "project" }, new { id = @"\d{1,10}" });
            // {action} is taken from the last segment, so any AjaxProjects action can be reached
            // under "documents/". Download has its own route above because it needs a numeric
            // fileId.
            routes.MapRoute(null, "project/{projectcode}/{id}/documents/{action}", new { controller = "AjaxProjects", container = "project" }, new { id = @"\d{1,10}" });
            
			#endregion

			#region Projects - Inline Edit

			// "item/edit" and "item/edit/save" share a prefix but differ in length, so neither
			// shadows the other.
			routes.MapRoute(null, "{container}/{id}/item/edit", new { controller = "AjaxProjects", action = "InlineEdit" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/edit/save", new { controller = "AjaxProjects", action = "InlineEditSave" }, new { id = @"-{0,1}\d{1,10}" });
			
			#endregion

			#region Projects - Inline Edit
			routes.MapRoute(null, "{container}/{id}/inline/get", new { controller = "AjaxProjects", action = "GetInlineEditProperty" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/inline/save", new { controller = "AjaxProjects", action = "SaveInlineEditProperty" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/item/get/customfield", new { controller = "AjaxProjects", action = "GetCustomFieldValue" }, new { id = @"-{0,1}\d{1,10}" });
            // The only inline-edit route without the {container}/{id} prefix. It uses a fixed
            // "project/filter" path instead.
            routes.MapRoute(null, "project/filter/get/customfield", new { controller = "AjaxProjects", action = "GetFilterCustomFieldValue" });
			#endregion             
			#endregion

			#region Admin
			// Project-scoped and global configure URLs both open the same Admin action.
			routes.MapRoute(null, "{container}/{id}/configure", new { controller = "Admin", action = "Configure" });
            routes.MapRoute(null, "configure", new { controller = "Admin", action = "Configure" });
			// Literal segments match without regard to case, so "admin/oauthcallback" also reaches
			// AuthorizeOAuth. The action name differs from the URL text.
			routes.MapRoute(null, "admin/OAuthCallback", new { controller = "Admin", action = "AuthorizeOAuth" });
			// The two-segment tab route comes before the one-segment form. Each matches only its
			// own segment count.
			routes.MapRoute(null, "configure/tab/{tab}/{subTab}", new { controller = "AjaxAdmin", action = "GetPage" });
			routes.MapRoute(null, "configure/tab/{tab}", new { controller = "AjaxAdmin", action = "GetSubMenu" });

			// The {tab}/{subTab} routes all end in a fixed verb, so they do not clash with
			// "configure/tab/{tab}/{subTab}" unless tab is literally "tab".
			routes.MapRoute(null, "configure/{tab}/{subTab}/savedata", new { controller = "AjaxAdmin", action = "SaveData" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/saveproperty", new { controller = "AjaxAdmin", action = "SaveProperty" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/getproperty", new { controller = "AjaxAdmin", action = "GetProperty" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/editor", new { controller = "AjaxAdmin", action = "Editor" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/getemailtemplate", new { controller = "AjaxAdmin", action = "GetEmailTemplate" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/add", new { controller = "AjaxAdmin", action = "Add" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/deletemessage", new { controller = "AjaxAdmin", action = "DeleteMessage" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/delete", new { controller = "AjaxAdmin", action = "DeleteAction" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/deleteform", new { controller = "AjaxAdmin", action = "DeleteForm" });
			routes.MapRoute(null, "configure/{tab}/{subTab}/resequence", new { controller = "AjaxAdmin", action = "Resequence" });
			// This route spells the segment {subtab} in lower case. Route value names are
			// case-insensitive, so the controller sees the same key as in the {subTab} routes
			// above.
			routes.MapRoute(null, "configure/{tab}/{subtab}/download", new { controller = "AjaxAdmin", action = "Download" });

			#region Admin - Templates
			// "duplicate/popup" must stay above "duplicate/{templateId}", or "popup" would be
			// taken as a template id.
			routes.MapRoute(null, "configure/template/duplicate/popup", new { controller = "AjaxAdmin", action = "DuplicateTemplatePopup" });
			routes.MapRoute(null, "configure/template/duplicate/{templateId}", new { controller = "AjaxAdmin", action = "DuplicateTemplate" });
			// templateId is unconstrained in these template routes, so any text, numeric or not,
			// reaches ExportTemplate, DuplicateTemplate or DeleteTemplate.
			routes.MapRoute(null, "configure/template/export/{templateId}", new { controller = "AjaxAdmin", action = "ExportTemplate" });
			routes.MapRoute(null, "configure/template/delete/{templateId}", new { controller = "AjaxAdmin", action = "DeleteTemplate" });
			routes.MapRoute(null, "configure/template/load", new { controller = "AjaxAdmin", action = "LoadTemplates" });
			#endregion

            #region Admin - Logo
            // Two literal segments. The configure/{tab}/{subTab}/... routes above all need four
            // segments and cannot take it, and "configure/logo/save" is one segment longer.
            routes.MapRoute(null, "configure/logo", new { controller = "AjaxAdmin", action = "GetLogoBox" });
            routes.MapRoute(null, "configure/logo/save", new { controller = "AjaxAdmin", action = "SaveLogoBox" });
            #endregion

			// Literal route under "configure/tab/...". Its four segments cannot match the two- or
			// three-segment tab routes above.
			routes.MapRoute(null, "configure/tab/apps/permissions/save", new { controller = "AjaxAdmin", action = "SaveAppPermissions" });

			#region Admin - Project Settings

			#region Components and Versions
			// The project settings routes put projectId directly after "project" and do not
			// constrain it. Non-numeric ids still match, and each sub-action is one segment longer
			// than its settings page route.
			routes.MapRoute(null, "project/{projectId}/settings/components/getproperty", new { controller = "AjaxProjects", action = "GetComponentProperty" });
			routes.MapRoute(null, "project/{projectId}/settings/components/setproperty", new { controller = "AjaxProjects", action = "SetComponentProperty" });
			routes.MapRoute(null, "project/{projectId}/settings/components/add", new { controller = "AjaxProjects", action = "AddComponent" });
			routes.MapRoute(null, "project/{projectId}/settings/components/save", new { controller = "AjaxProjects", action = "SaveComponent" });
			routes.MapRoute(null, "project/{projectId}/settings/components/delete", new { controller = "AjaxProjects", action = "DeleteComponent" });
			routes.MapRoute(null, "project/{projectId}/settings/components/sequence", new { controller = "AjaxProjects", action = "SequenceComponent" });

			routes.MapRoute(null, "project/{projectId}/settings/versions/getproperty", new { controller = "AjaxProjects", action = "GetVersionProperty" });
			routes.MapRoute(null, "project/{projectId}/settings/versions/setproperty", new { controller = "AjaxProjects", action = "SetVersionProperty" });
			routes.MapRoute(null, "project/{projectId}/settings/versions/add", new { controller = "AjaxProjects", action = "AddVersion" });
			routes.MapRoute(null, "project/{projectId}/settings/versions/save", new { controller = "AjaxProjects", action = "SaveVersion" });
			routes.MapRoute(null, "project/{projectId}/settings/versions/delete", new { controller = "AjaxProjects", action = "DeleteVersion" });
			routes.MapRoute(null, "project/{projectId}/settings/versions/sequence", new { controller = "AjaxProjects", action = "SequenceVersion" });
			#endregion

			#region Defaults
			routes.MapRoute(null, "project/{projectId}/settings/defaults/save", new { controller = "AjaxProjects", action = "SaveDefaults" });
			#endregion

			// Each settings page route is one segment shorter than its sub-action routes. It
			// cannot capture them, so its position relative to the add, save, edit and delete
			// routes does not change matching.
			routes.MapRoute(null, "project/{projectId}/settings/components", new { controller = "AjaxProjects", action = "SettingsComponent" });
			routes.MapRoute(null, "project/{projectId}/settings/versions", new { controller = "AjaxProjects", action = "SettingsVersion" });
			routes.MapRoute(null, "project/{projectId}/settings/templatedcontent", new { controller = "AjaxProjects", action = "SettingsTemplatedContent" });
			routes.MapRoute(null, "project/{projectId}/settings/defaults", new { controller = "AjaxProjects", action = "SettingsDefaults" });
			routes.MapRoute(null, "project/{projectId}/settings/cflookup", new { controller = "AjaxProjects", action = "SettingsCfLookup" });
			
			#region Templated Content
			routes.MapRoute(null, "project/{projectId}/settings/templatedcontent/add", new { controller = "AjaxProjects", action = "AddTemplatedContent" });
			routes.MapRoute(null, "project/{projectId}/settings/templatedcontent/save", new { controller = "AjaxProjects", action = "SaveTemplatedContent" });
			routes.MapRoute(null, "project/{projectId}/settings/templatedcontent/edit", new { controller = "AjaxProjects", action = "EditTemplatedContent" });
			routes.MapRoute(null, "project/{projectId}/settings/templatedcontent/delete", new { controller = "AjaxProjects", action = "DeleteTemplatedContent" });
			
			#endregion

			// Unlike the "project/{projectId}/settings/..." routes, this form uses the
			// {container}/{id} prefix and has no constraint, so any leading pair of segments
			// reaches the Settings action.
			routes.MapRoute(null, "{container}/{id}/project/settings", new { controller = "AjaxProjects", action = "Settings" });
                        
            #endregion
			#endregion

            #region Wizard

            routes.MapRoute(null, "wizard/view", new { controller = "AjaxWizard", action = "GetCurrentView" });
            // "wizard/start" and "wizard/step" both run the Step action. The URL text is not
            // passed along as a route value to tell them apart.
            routes.MapRoute(null, "wizard/start", new { controller = "AjaxWizard", action = "Step" });
            routes.MapRoute(null, "wizard/step", new { controller = "AjaxWizard", action = "Step" });
            routes.MapRoute(null, "wizard/pull", new { controller = "AjaxWizard", action = "Pull" });
			routes.MapRoute(null, "wizard/action/contact", new { controller = "AjaxWizard", action = "Contact" });
			routes.MapRoute(null, "wizard/action/download", new { controller = "AjaxWizard", action = "Download" });
			routes.MapRoute(null, "wizard/action/pricing", new { controller = "AjaxWizard", action = "Pricing" });
			routes.MapRoute(null, "wizard/action/feedback", new { controller = "AjaxWizard", action = "Feedback" });
            #endregion

            #region Api

			#region Main
			// Web API routes share the same RouteTable as MVC routes, so their order relative to
			// the MVC routes above matters too.
			routes.MapHttpRoute(null, "api/{controller}/filtered", new { action = "GetFiltered" });
			// The route accepts any HTTP verb and does not constrain cardId. Which verbs the
			// action answers is left to Web API action selection.
			routes.MapHttpRoute(null, "api/items/card/{cardId}", new { controller = "Items", action = "GetAppNavCardItems" });
			#endregion

			#region Api - Project Components

			// Routes for the same URL but different HTTP methods are told apart only by their
			// method constraint. Each verb must keep its own entry.
			routes.MapHttpRoute(null, "api/projects/{projectId}/components", new { controller = "Projects", action = "GetProjectComponents" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// HttpMethodConstraint matches only the request's real verb. A GET for one component
			// therefore never reaches the PUT or DELETE actions registered for the same URL below.
			routes.MapHttpRoute(null, "api/projects/{projectId}/components/{id}", new { controller = "Projects", action = "ComponentGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// PUT and DELETE use MethodOverrideConstraint rather than HttpMethodConstraint. Those
			// verbs can therefore arrive through the override mechanism handled by
			// MethodOverrideHandler, added in ConfigureApi.
			routes.MapHttpRoute(null, "api/projects/{projectId}/components/{id}", new { controller = "Projects", action = "PutComponent", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/projects/{projectId}/components/{id}", new { controller = "Projects", action = "ComponentDelete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			// POST on the collection URL. It is listed after PUT and DELETE, but the verb
			// constraints keep all these routes apart regardless of order.
			routes.MapHttpRoute(null, "api/projects/{projectId}/components", new { controller = "Projects", action = "PostComponent" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Api - Items
			
			#region Roadmap/Changelog
			// versionid has an optional default but is followed by the literal "roadmap", so the
			// URL must still supply it. "api/items/5/roadmap" passes 5, while "api/items/roadmap"
			// does not match this route.
			routes.MapHttpRoute(null, "api/items/{versionid}/roadmap", new { controller = "Items", action = "GetRoadmap", versionid = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/items/{versionid}/changelog", new { controller = "Items", action = "GetChangelog", versionid = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			#endregion
			#endregion

			#region Api - Project Versions

			routes.MapHttpRoute(null, "api/projects/{projectId}/versions", new { controller = "Projects", action = "GetProjectVersions" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/projects/{projectId}/versions/{id}", new { controller = "Projects", action = "VersionGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/projects/{projectId}/versions/{id}", new { controller = "Projects", action = "PutVersion", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/projects/{projectId}/versions/{id}", new { controller = "Projects", action = "VersionDelete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/projects/{projectId}/versions", new { controller = "Projects", action = "PostVersion" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Api - Project Resources

			routes.MapHttpRoute(null, "api/projects/{projectId}/resources", new { controller = "Projects", action = "GetProjectResources" }, new { httpMethod = new HttpMethodConstraint("GET") });
			#endregion

			#region Api - Issue Data

            // {controller} comes from the URL, so dependencies, links and history work for any API
            // controller that has these actions.
            routes.MapHttpRoute(null, "api/{controller}/{id}/dependencies", new { action = "GetDependencies", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
            routes.MapHttpRoute(null, "api/{controller}/{id}/links", new { action = "GetLinks", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
            routes.MapHttpRoute(null, "api/{controller}/{id}/history", new { action = "GetHistory", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });

			#region Time Tracking

			// The GET routes for a single time entry and for the list share a prefix but differ in
			// segment count, so both can be GET routes.
			routes.MapHttpRoute(null, "api/items/{issueid}/times/{id}", new { controller = "Items", action = "GetTime" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/items/{issueid}/times", new { controller = "Items", action = "GetTimes" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// The PUT route has no {id} segment, so EditTime gets no id from the path. The DELETE
			// route below carries the entry id as its last segment.
			routes.MapHttpRoute(null, "api/items/{issueid}/times", new { controller = "Items", action = "EditTime", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{issueid}/times/{id}", new { controller = "Items", action = "DeleteTime", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items/{issueid}/times", new { controller = "Items", action = "LogTime" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Comments

			routes.MapHttpRoute(null, "api/items/{issueid}/comments/{id}", new { controller = "Items", action = "IssueCommentGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// Listing comments takes {controller} from the URL, so any API controller with an
			// IssueCommentsGet action can serve it. The single-comment, update, delete and create
			// routes are fixed to Items.
			routes.MapHttpRoute(null, "api/{controller}/{issueid}/comments", new { action = "IssueCommentsGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/items/{issueid}/comments", new { controller = "Items", action = "IssueCommentUpdate", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{issueid}/comments/{id}", new { controller = "Items", action = "IssueCommentDelete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items/{issueid}/comments", new { controller = "Items", action = "IssueCommentCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Custom Fields

			// PUT and POST share the "customfield/data" URL and are told apart only by their verb
			// constraints.
			routes.MapHttpRoute(null, "api/items/{issueid}/customfield/data", new { controller = "Items", action = "CustomFieldDataUpdate", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{issueid}/customfield/data", new { controller = "Items", action = "CustomFieldDataCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Issue Links

			routes.MapHttpRoute(null, "api/items/{issueid}/links", new { controller = "Items", action = "LinkCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Attachments

			routes.MapHttpRoute(null, "api/items/{issueid}/attachments/{id}", new { controller = "Items", action = "IssueAttachmentGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// Attachments follow the same split as comments: the list GET takes {controller} from
			// the URL, and every other attachment route is fixed to Items.
			routes.MapHttpRoute(null, "api/{controller}/{issueid}/attachments", new { action = "IssueAttachmentsGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/items/{issueid}/attachments", new { controller = "Items", action = "IssueAttachmentUpdate", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{issueid}/attachments/{id}", new { controller = "Items", action = "IssueAttachmentDelete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items/{issueid}/attachments", new { controller = "Items", action = "IssueAttachmentCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Source Control

			routes.MapHttpRoute(null, "api/items/{issueid}/sourcecontrolfiles/{id}", new { controller = "Items", action = "SourceControlFileGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// Source control files repeat that split. The list takes the controller from the URL,
			// while get-by-id, update, delete and create go to Items.
			routes.MapHttpRoute(null, "api/{controller}/{issueid}/sourcecontrolfiles", new { action = "SourceControlFilesGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/items/{issueid}/sourcecontrolfiles", new { controller = "Items", action = "SourceControlFileUpdate", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{issueid}/sourcecontrolfiles/{id}", new { controller = "Items", action = "SourceControlFileDelete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items/{issueid}/sourcecontrolfiles", new { controller = "Items", action = "SourceControlFileCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });
			
			#endregion

			#region Code Commits

			routes.MapHttpRoute(null, "api/items/{issueid}/codecommits", new { controller = "Items", action = "CodeCommitCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Watchers

			routes.MapHttpRoute(null, "api/items/{issueid}/watchers", new { controller = "Items", action = "IssueWatchersGet" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// Numeric ids pick the user-id route; any other text falls to the {email} route below.
			// The two must stay in this order.
			routes.MapHttpRoute(null, "api/items/{issueid}/watchers/{userid}", new { controller = "Items", action = "IssueWatchersDelete" }, new { userid = @"\d{1,10}", httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items/{issueid}/watchers/{email}", new { controller = "Items", action = "IssueWatchersDelete" }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			// Same numeric-before-email ordering as the delete routes, for POST.
			routes.MapHttpRoute(null, "api/items/{issueid}/watchers/{userid}", new { controller = "Items", action = "IssueWatchersCreate" }, new { userid = @"\d{1,10}", httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/items/{issueid}/watchers/{email}", new { controller = "Items", action = "IssueWatchersCreate" }, new { httpMethod = new HttpMethodConstraint("POST") });
			// POST only. Its literal ending keeps it apart from
			// "api/{controller}/username/{username}" below, which has one more segment and no verb
			// constraint.
			routes.MapHttpRoute(null, "api/{controller}/usernamew", new { action = "WindowsUsername" }, new { httpMethod = new HttpMethodConstraint("POST") });
			#endregion

			#region Users

			// No method constraint, so any verb matches this route.
			routes.MapHttpRoute(null, "api/{controller}/username/{username}", new { action = "GetUsername", id = RouteParameter.Optional });			
			// "active" and "active/count" are literal routes ahead of "api/users/{id}". Without
			// that ordering, "active" would be read as a user id.
			routes.MapHttpRoute(null, "api/users/active", new { controller = "Users", action = "GetActive", id = RouteParameter.Optional });
			// "active/count" is one segment longer than "active", so each URL reaches its own
			// action. Both are listed ahead of the "api/users/{id}" routes.
			routes.MapHttpRoute(null, "api/users/active/count", new { controller = "Users", action = "GetActiveUserCount", id = RouteParameter.Optional });
			// GET, POST and PUT on bare "api/users" each have their own route. A DELETE on bare
			// "api/users" skips the DELETE route below, whose id is required, and lands on the
			// final unconstrained route with no id.
			routes.MapHttpRoute(null, "api/users", new { controller = "Users", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/users", new { controller = "Users", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/users", new { controller = "Users", action = "Put" }, new { httpMethod = new HttpMethodConstraint("PUT") });
			routes.MapHttpRoute(null, "api/users/{id}/organizations", new { controller = "Users", action = "GetOrganizations", id = RouteParameter.Optional });
			// DELETE is listed before the unconstrained "api/users/{id}" GET-by-default route,
			// which otherwise matches every verb.
			routes.MapHttpRoute(null, "api/users/{id}", new { controller = "Users", action = "Delete" }, new { httpMethod = new HttpMethodConstraint("DELETE") });
			// No method constraint: this catches any verb on "api/users" or "api/users/{id}" not
			// claimed above.
			routes.MapHttpRoute(null, "api/users/{id}", new { controller = "Users", action = "Get", id = RouteParameter.Optional });

			#endregion

			#region Custom Fields

			// The optional id lets one GET route serve both "api/customfields" for the list and
			// "api/customfields/7" for one field.
			routes.MapHttpRoute(null, "api/customfields/{id}", new { controller = "CustomFields", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/customfields", new { controller = "CustomFields", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/customfields", new { controller = "CustomFields", action = "Put" }, new { httpMethod = new HttpMethodConstraint("PUT") });
			routes.MapHttpRoute(null, "api/customfields/{id}", new { controller = "CustomFields", action = "Delete" }, new { httpMethod = new HttpMethodConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/customfieldslookup", new { controller = "CustomFields", action = "InsertLookup" }, new { httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/customfieldslookup", new { controller = "CustomFields", action = "UpdateLookup" }, new { httpMethod = new HttpMethodConstraint("PUT") });
			// Deleting a lookup row needs both the custom field id and the row id, in that order,
			// as path segments. "api/customfieldslookup/3/10" passes customfieldid 3 and rowid 10.
			routes.MapHttpRoute(null, "api/customfieldslookup/{customfieldid}/{rowid}", new { controller = "CustomFields", action = "DeleteLookup" }, new { httpMethod = new HttpMethodConstraint("DELETE") });

			#endregion

			#region Navigation Cards

			routes.MapHttpRoute(null, "api/navigationcards", new { controller = "NavigationCards", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/navigationcards", new { controller = "NavigationCards", action = "Put" }, new { httpMethod = new HttpMethodConstraint("PUT") });
			routes.MapHttpRoute(null, "api/navigationcards/{id}", new { controller = "NavigationCards", action = "Delete" }, new { httpMethod = new HttpMethodConstraint("DELETE") });
			// Listed after the DELETE route for the same URL. The verb constraint alone decides
			// which of the two takes a request.
			routes.MapHttpRoute(null, "api/navigationcards/{id}", new { controller = "NavigationCards", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/navigationcards/users/{userId}", new { controller = "NavigationCards", action = "GetByUser", userId = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			#endregion

			#region Project/Group

			routes.MapHttpRoute(null, "api/groups/ad/mapping", new { controller = "ActiveDirectoryGroupMapping", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/groups/ad/mapping", new { controller = "ActiveDirectoryGroupMapping", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/groups/ad/mapping", new { controller = "ActiveDirectoryGroupMapping", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			// "api/groups/ad/..." routes come before "api/groups/{id}", or "ad" would be read as a
			// group id.
			routes.MapHttpRoute(null, "api/groups/ad/{id}", new { controller = "ActiveDirectoryGroups", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/groups/ad/{id}", new { controller = "ActiveDirectoryGroups", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/groups/ad", new { controller = "ActiveDirectoryGroups", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			routes.MapHttpRoute(null, "api/groups/ad", new { controller = "ActiveDirectoryGroups", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });

			// Reached only when the ActiveDirectory routes above decline. A GET on "api/groups/ad"
			// is already taken by the ActiveDirectoryGroups GET route, whose id is optional, so it
			// never arrives here.
			routes.MapHttpRoute(null, "api/groups/{id}", new { controller = "ProjectGroups", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
            routes.MapHttpRoute(null, "api/groups", new { controller = "ProjectGroups", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/groups/{id}", new { controller = "ProjectGroups", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/groups", new { controller = "ProjectGroups", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			// The four-segment leave and join forms with a project id come before the shorter
			// forms. Each matches only its own segment count.
			routes.MapHttpRoute(null, "api/groups/{id}/leave/{userId}/{projectId}", new { controller = "ProjectGroupMembership", action = "DeleteProject", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/groups/{id}/join/{userId}/{projectId}", new { controller = "ProjectGroupMembership", action = "JoinProject", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("POST") });

			routes.MapHttpRoute(null, "api/groups/{id}/leave/{userId}", new { controller = "ProjectGroupMembership", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/groups/{id}/join/{userId}", new { controller = "ProjectGroupMembership", action = "Join", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Organizations

			routes.MapHttpRoute(null, "api/organizations", new { controller = "Organizations", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
            routes.MapHttpRoute(null, "api/organizations/{id}", new { controller = "Organizations", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/organizations", new { controller = "Organizations", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/organizations/{id}", new { controller = "Organizations", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/organizations", new { controller = "Organizations", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			// Organization membership uses a separate OrganizationMembership controller. Unlike
			// the group routes, there is no project-scoped four-segment form.
			routes.MapHttpRoute(null, "api/organizations/{id}/leave/{userId}", new { controller = "OrganizationMembership", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/organizations/{id}/join/{userId}", new { controller = "OrganizationMembership", action = "Join", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("POST") });
			#endregion

			#region Repeated Comments
			// "repeated" and the originator routes must stay above "api/items/{id}", or their
			// literal segments would be taken as item ids.
			routes.MapHttpRoute(null, "api/items/repeated", new { controller = "Items", action = "GetRepeated" }, new { httpMethod = new HttpMethodConstraint("GET") });
			#endregion

			#region Filter Badges

            // The "all" form has one more segment than the GetByOriginator route below, so each
            // URL reaches only one of them. "api/items/originator/abc/name/def" goes to
            // GetByOriginator with type "abc" and name "def".
            routes.MapHttpRoute(null, "api/items/originator/all/{type}/name/{name}", new { controller = "Items", action = "GetAllByOriginator" }, new { httpMethod = new HttpMethodConstraint("GET") });

            routes.MapHttpRoute(null, "api/items/originator/{type}/name/{name}", new { controller = "Items", action = "GetByOriginator" }, new { httpMethod = new HttpMethodConstraint("GET") });
            
			#endregion

			#region Get By Id / CRUD 

			// Generic item CRUD routes come after all more specific "api/items/..." routes.
			routes.MapHttpRoute(null, "api/items/{id}", new { controller = "Items", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			// PUT and POST target bare "api/items", while GET and DELETE take the id segment. A
			// GET on bare "api/items" still matches the GET route above through its optional id.
			routes.MapHttpRoute(null, "api/items", new { controller = "Items", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/items/{id}", new { controller = "Items", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/items", new { controller = "Items", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Type

			routes.MapHttpRoute(null, "api/type", new { controller = "Type", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			// "template/{templateid}" is listed before "{id}". A single segment matches only
			// "{id}", and two segments match only the template route.
			routes.MapHttpRoute(null, "api/type/template/{templateid}", new { controller = "Type", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/type/{id}", new { controller = "Type", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/type", new { controller = "Type", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/type/{id}", new { controller = "Type", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/type", new { controller = "Type", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region TimeType

			// TimeType, Priority, Status, Severity and Resolution below repeat the Type layout
			// exactly: list, by template, by id, PUT, DELETE by id, and POST, each on its own
			// controller.
			routes.MapHttpRoute(null, "api/timetype", new { controller = "TimeType", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/timetype/template/{templateid}", new { controller = "TimeType", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/timetype/{id}", new { controller = "TimeType", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/timetype", new { controller = "TimeType", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/timetype/{id}", new { controller = "TimeType", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/timetype", new { controller = "TimeType", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Priority

			routes.MapHttpRoute(null, "api/priority", new { controller = "Priority", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/priority/template/{templateid}", new { controller = "Priority", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/priority/{id}", new { controller = "Priority", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/priority", new { controller = "Priority", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/priority/{id}", new { controller = "Priority", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/priority", new { controller = "Priority", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Status

			routes.MapHttpRoute(null, "api/status", new { controller = "Status", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/status/template/{templateid}", new { controller = "Status", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/status/{id}", new { controller = "Status", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/status", new { controller = "Status", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/status/{id}", new { controller = "Status", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/status", new { controller = "Status", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Severity

			routes.MapHttpRoute(null, "api/severity", new { controller = "Severity", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/severity/template/{templateid}", new { controller = "Severity", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/severity/{id}", new { controller = "Severity", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/severity", new { controller = "Severity", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/severity/{id}", new { controller = "Severity", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/severity", new { controller = "Severity", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region Resolution

			routes.MapHttpRoute(null, "api/resolution", new { controller = "Resolution", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/resolution/template/{templateid}", new { controller = "Resolution", action = "GetByTemplate", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/resolution/{id}", new { controller = "Resolution", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/resolution", new { controller = "Resolution", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/resolution/{id}", new { controller = "Resolution", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/resolution", new { controller = "Resolution", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#region LinkType

			// LinkTypes has only the two read routes, and its controller name is plural while the
			// URL segment is singular.
			routes.MapHttpRoute(null, "api/linktype", new { controller = "LinkTypes", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/linktype/template/{templateid}", new { controller = "LinkTypes", action = "GetByTemplate" }, new { httpMethod = new HttpMethodConstraint("GET") });

			#endregion

			#region Template

			routes.MapHttpRoute(null, "api/template", new { controller = "Template", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") });
			// This route has no optional default, so it needs the id segment. The bare route above
			// covers the list form.
			routes.MapHttpRoute(null, "api/template/{id}", new { controller = "Template", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });

			#endregion

			#region Projects

			routes.MapHttpRoute(null, "api/projects", new { controller = "Projects", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/projects/{id}", new { controller = "Projects", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/projects", new { controller = "Projects", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/projects/{id}", new { controller = "Projects", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/projects", new { controller = "Projects", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });

			#endregion

			#endregion

			#endregion

			#region Breeze

			#region Enqury
			// POST to enquiry has its own route; other verbs on "api/breeze/enquiry/{id}" select
			// the action by HTTP method, since no action is given.
			routes.MapHttpRoute(null, "api/breeze/enquiry", new { controller = "Enquiry", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
            routes.MapHttpRoute(null, "api/breeze/enquiry/{id}", new { controller = "Enquiry", id = RouteParameter.Optional });

			#endregion

			#region Mailbox
			routes.MapHttpRoute(null, "api/breeze/mailbox", new { controller = "Mailbox", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			// limit and skip are unconstrained and taken in that order.
			// "api/breeze/mailbox/9/messages/20/40" gives mailboxid 9, limit 20 and skip 40.
			routes.MapHttpRoute(null, "api/breeze/mailbox/{mailboxid}/messages/{limit}/{skip}", new { controller = "Mailbox", action = "GetMessages" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// Added before the generic "api/breeze/{controller}/{id}" route. Otherwise this URL
			// would go to a controller named "mailbox" with id "updatemessages" and no action.
			routes.MapHttpRoute(null, "api/breeze/mailbox/updatemessages", new { controller = "Mailbox", action = "UpdateMessages" }, new { httpMethod = new HttpMethodConstraint("POST") });
			#endregion


			// Specific breeze routes must sit above the generic "api/breeze/{controller}/{id}"
			// route added later.
			routes.MapHttpRoute(null, "api/breeze/enquirygetmessageid", new { controller = "Enquiry", action = "GetByMessageIDs" }, new { httpMethod = new HttpMethodConstraint("POST") });
			#endregion

			#region Admin

			// Named routes; the names can be used to build URLs to these endpoints.
			routes.MapHttpRoute("SchedulerProcesses", "api/admin/scheduler", new { controller = "Admin", action = "GetSchedulerProcesses" });
			routes.MapHttpRoute("GeminiConfiguration", "api/admin/configuration", new { controller = "Admin", action = "GetConfiguration" });
			// These admin routes name both controller and action and set no verb constraint, so
			// the URL alone picks the action for every HTTP method.
			routes.MapHttpRoute(null, "api/admin/scheduler/settings", new { controller = "Admin", action = "SchedulerSettings" } );
			routes.MapHttpRoute(null, "api/admin/alerts/pending", new { controller = "Admin", action = "GetPendingCardAlerts" } );
			routes.MapHttpRoute(null, "api/admin/alerts/templates", new { controller = "Admin", action = "GetAlertTemplates" } );
			routes.MapHttpRoute(null, "api/admin/appnav/update", new { controller = "Admin", action = "UpdateAppNavCard" } );
			routes.MapHttpRoute(null, "api/admin/permissionsets", new { controller = "Admin", action = "GetPermissionSets" } );
			routes.MapHttpRoute(null, "api/admin/version", new { controller = "Admin", action = "GetVersion" });
			#endregion

			#region Licensing

			// The route has an optional id default but no {id} segment, so it matches only the
			// bare "api/licensing" path, and only for GET.
			routes.MapHttpRoute(null, "api/licensing", new { controller = "Licensing", action = "Get", id = RouteParameter.Optional }, new { httpMethod = new HttpMethodConstraint("GET") } );
			// The next route has the same URL and action with POST, so Breeze answers both GET and
			// POST. Any other verb does not match either route.
			routes.MapHttpRoute(null, "api/licensing/breeze", new {controller = "Licensing", action = "Breeze"}, new {httpMethod = new HttpMethodConstraint("GET")});
			routes.MapHttpRoute(null, "api/licensing/breeze", new {controller = "Licensing", action = "Breeze"}, new {httpMethod = new HttpMethodConstraint("POST")});
			#endregion

			#region Sla Calendar

			// Same CRUD layout as the type routes, on the Slas controller. GET has separate forms
			// with and without an id, PUT and POST use the bare path, and DELETE takes the id.
			routes.MapHttpRoute(null, "api/sla/calendar", new { controller = "Slas", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/sla/calendar/{id}", new { controller = "Slas", action = "Get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/sla/calendar", new { controller = "Slas", action = "Put", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/sla/calendar/{id}", new { controller = "Slas", action = "Delete", id = RouteParameter.Optional }, new { httpMethod = new MethodOverrideConstraint("DELETE") });
			routes.MapHttpRoute(null, "api/sla/calendar", new { controller = "Slas", action = "Post" }, new { httpMethod = new HttpMethodConstraint("POST") });
			#endregion

			#region Issue Widget Data
			// Every widget route uses the Widgets controller. GETs all map to "get" and are told
			// apart by path shape: globalsettings takes appId, widgetdata and projectsettings take
			// two ids, and the issue form of widgetdata takes three.
			routes.MapHttpRoute(null, "api/widgets/globalsettings/{appId}", new { controller = "Widgets", action = "get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/widgets/globalsettings/{appId}", new { controller = "Widgets", action = "put" }, new { httpMethod = new MethodOverrideConstraint("PUT") });
			routes.MapHttpRoute(null, "api/widgets/widgetdata/{appId}/{projectid}", new { controller = "Widgets", action = "get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/widgets/projectsettings/{appId}/{projectId}", new { controller = "Widgets", action = "get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			routes.MapHttpRoute(null, "api/widgets/widgetdata/{appId}/{controlId}/{itemId}", new { controller = "Widgets", action = "get" }, new { httpMethod = new HttpMethodConstraint("GET") });
			// PUT on the three-id widgetdata URL goes to putissuewidgetdata. The GET route for the
			// same URL above is kept apart by its verb constraint.
			routes.MapHttpRoute(null, "api/widgets/widgetdata/{appId}/{controlId}/{itemId}", new { controller = "Widgets", action = "putissuewidgetdata" }, new { httpMethod = new MethodOverrideConstraint("PUT") });

			#endregion

			#region

			// Breeze routes MUST GO last
			routes.MapHttpRoute(null, "api/breeze/{controller}/{id}", new { id = RouteParameter.Optional });

			#endregion

			// For CORS testing
			routes.MapHttpRoute(null, "api/cors/{controller}/{action}");
			// Answers OPTIONS on any API path through the Type controller's Options action. No
			// other verb matches this route.
			routes.MapHttpRoute(null, "api/{*test}", new { controller = "Type", action = "Options" }, new { httpMethod = new HttpMethodConstraint(new string[] { "OPTIONS" }) });

			#region Errors
			// These error pages are the redirect targets used by ApplicationError.
			routes.MapRoute(null, "500", new { controller = "Error", action = "Error500" });
			routes.MapRoute(null, "403", new { controller = "Error", action = "Error403" });
			// The explicit "404" path resolves to the same action as the final catch-all, so
			// "~/404" works as a redirect target like "~/500".
			routes.MapRoute(null, "404", new { controller = "Error", action = "Error404" });

            #endregion
            
			#region Resources
			
			routes.MapRoute(null, "resources/get", new { controller = "AjaxSystem", action = "GetTranslation" });
			routes.MapRoute(null, "system/getbykey", new { controller = "AjaxSystem", action = "GetTranslationsEditorForKey" });
            #endregion

			#region Details pane

			// Detail pane routes are added after the API routes. Their "{container}/{id}/..."
			// shapes do not start with "api".
			routes.MapRoute(null, "{container}/{id}/metrics", new { controller = "AjaxWorkspaceMetrics",  action = "GetMetrics" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/people", new { controller = "AjaxWorkspacePeople", action = "GetPeoplePane" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/chat", new { controller = "AjaxWorkspaceChat", action = "GetChatPane" }, new { id = @"-{0,1}\d{1,10}" });
			// "chat/add" is one segment longer than "chat", so the two are kept apart by length.
			// The same holds for "reports/upload" and "reports".
			routes.MapRoute(null, "{container}/{id}/chat/add", new { controller = "AjaxWorkspaceChat", action = "AddChat" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/reports", new { controller = "AjaxWorkspaceReports", action = "GetReportsList" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/notifications", new { controller = "AjaxWorkspaceNotifications", action = "GetNotificationsPane" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/sign-up", new { controller = "AjaxSystem", action = "GetSignUpPane" }, new { id = @"-{0,1}\d{1,10}" });
			routes.MapRoute(null, "{container}/{id}/reports/upload", new { controller = "AjaxWorkspaceReports", action = "UploadReport" }, new { id = @"-{0,1}\d{1,10}" });
			#endregion
			
			#region Settings
			routes.MapRoute(null, "usersettings/newsletter", new { controller = "AjaxSystem", action = "SubscribedToNewsletter" });
			#endregion

			#region Co-workers
			routes.MapRoute(null, "coworkers/show", new { controller = "AjaxSystem", action = "ShowCoworkers" });
			routes.MapRoute(null, "coworkers/add", new { controller = "AjaxSystem", action = "AddCoworkers" });
			#endregion

			
			// The site root opens the login page.
			routes.MapRoute(null, "", new { controller = "Account", action = "Login" });

            // Catch all for 404 errors. This MUST be at end or clogs all the routes
            routes.MapRoute(name: "404-PageNotFound", url: "{*url}", defaults: new { controller = "Error", action = "Error404" });
        }
		#endregion

		#region Handle Request

		protected void ApplicationPostAuthenticateRequest(Object sender, EventArgs e)
        {

        }

        protected void ApplicationAuthenticateRequest(Object sender, EventArgs e)
        {
            
        }

        protected void ApplicationBeginRequest(object sender, EventArgs e)
        {
            // Config is read on every request, so it must be set in Application_Start before the
            // first request arrives. The profiler runs only in debug mode.
            if (Config.Debug)
                MiniProfiler.Start(ProfileLevel.Verbose);

            // Set on every request so that IIS keeps this application's own error responses
            // instead of substituting its custom pages.
            Response.TrySkipIisCustomErrors = true;
        }

		/// <summary>
		/// EndRequest is still raised after ApplicationError redirects, so the profiler stop and
		/// the 404 check also apply to requests that failed.
		/// </summary>
		protected void ApplicationEndRequest(object sender, EventArgs e)
		{
			// Stops the profiler started in BeginRequest; both are gated on the same flag.
			if (Config.Debug)
				MiniProfiler.Stop();

            // 404 responses pass through unchanged rather than being replaced by an IIS error
            // page.
            if (Response.StatusCode == 404)
                Response.TrySkipIisCustomErrors = true;
		}
		#endregion

		#region Logging

		/// <summary>
		/// Writes to the file log and to the application's log store. Every failure is swallowed,
		/// so logging never throws to the caller. notifyAdmin is accepted but not read here.
		/// </summary>
		public static void LogException(string message, string error, bool notifyAdmin = true)
		{
            try
            {
                // With message "Save failed" and error "Timeout", the file log entry reads
                // "Message:Save failed, Error:Timeout".
                Logger.Log.Error(string.Format("Message:{0}, Error:{1}", message, error));

				// LogManager() builds its manager from the container on every call, so this write
				// fails when the container is not ready. The catch hides that failure, and the
				// file log entry already written remains.
				LogManager().LogError(message, error);
            }
            catch { }
		}

		/// <summary>
		/// Writes to three places in turn: the file log, ELMAH when a request context exists, then
		/// the log store. message reaches only the log store. notifyAdmin is not read in this
		/// overload.
		/// </summary>
		public static void LogException(Exception ex, bool notifyAdmin = true, string message = "")
		{
            try
            {
                // The file log is written first, so a later failure in ELMAH or the log store does
                // not lose the entry.
                Logger.Log.Error(ex);

                // ELMAH signalling needs a request context. Background jobs without one skip it.
                if (HttpContext.Current != null)
                {
                    ErrorSignal signal = ErrorSignal.FromCurrentContext();
                    if (signal != null)
                        signal.Raise(ex);
                }
            }
            catch { }
            // Runs in its own try, so a failure in the first block still lets the log store be
            // written.
            try
            {
                // this can consistently fail and that should be allowed.
                LogManager().LogError(ex, message);
            }
            catch { }
        }

		#endregion

		#region Manager

        /// <summary>
        /// Resolves the UserContext registered per HttpContext. If resolution yields null, a new
        /// empty context is used, and the current configuration is always attached.
        /// </summary>
        public static UserContext UserContext()
        {
            var ctx = Container.Resolve<UserContext>(new ResolverOverride[] { }) ?? new UserContext();
            // Config is assigned on every call, so the returned context always carries the current
            // static configuration, including one set by RefreshConfig.
            ctx.Config = Config;
            return ctx;
        }

		/// <summary>
		/// Username comparison ignores case. An unknown user returns null (default of a class)
		/// rather than throwing.
		/// </summary>
		public static T GetManager<T>(string username) where T : BaseManager
		{
            var cache = Container.Resolve<ICacheContainer>(new ResolverOverride[] { });
			// Find returns the first cached user that matches, so "ADMIN" finds a cached "admin".
			// A null username matches only a cached user whose Username is also null, because
			// Compare treats two nulls as equal.
			var user = cache.Users.Find(u => string.Compare(u.Username, username, System.StringComparison.InvariantCultureIgnoreCase) == 0);
			if (user == null) return default(T);
			return GetManager<T>(user);
		}

        /// <summary>
        /// Builds a manager for the given user outside a normal request, for example from a
        /// scheduled job.
        /// </summary>
        public static T GetManager<T>(User user) where T : BaseManager
        {
            // Need to create a dummy http context in scheduler scenario
            try
            {
                // Only a thread with no request gets a dummy context; a live request's context is
                // left untouched.
                if (HttpContext.Current == null)
                {
                    // SimpleWorkerRequest takes the page "/dummy", the query "dummy" and a
                    // StringWriter as its output. Anything written to this fake response goes to a
                    // writer nobody reads.
                    SimpleWorkerRequest req = new SimpleWorkerRequest("/dummy", "dummy", new StringWriter());
                    HttpContext ctx = new HttpContext(req);
                    // The UserContext is stored under its type's assembly-qualified name, so any
                    // lookup keyed by that name within this fake request finds this user.
                    // AssetsUrl is empty when no CDN is configured.
                    ctx.Items[typeof(UserContext).AssemblyQualifiedName] = new UserContext() { User = new UserDto(user), ResourceManager = Solvalix.Gemini.Business.ResourceManager.Instance, Config = Config, Url = Config.Url, AssetsUrl = Config.CDN.HasValue() ? Config.CDN : string.Empty };
                    // The fake context is not cleared before GetManager returns. Later calls on
                    // the same thread find HttpContext.Current set and skip this block, keeping
                    // the first user's UserContext in Items.
                    HttpContext.Current = ctx;
                }
            }
            catch
            {
                // catch session not supported issues
            }

			// T must have a public constructor taking (ICacheContainer, UserContext,
			// GeminiContext) in this order; otherwise Activator throws.
			var manager = (T)Activator.CreateInstance(typeof(T), new object[] { Cache(), BuildUserContext(user), GeminiContext() });

			if (manager.UserContext.Url.IsEmpty())
			{
				manager.UserContext.Url = Config.Url;

				if (manager.UserContext.Url.HasValue() && !manager.UserContext.Url.EndsWith("/"))
				{
					manager.UserContext.Url = Config.Url + '/';
				}
			}
            // Permissions are built from all types, permission sets and organizations loaded
            // through the new manager, so this runs after the manager and its Url are set.
            manager.UserContext.PermissionsManager = new PermissionsManager(
				manager.UserContext.User, 
				new MetaManager(manager).TypeGetAll(), 
				new PermissionSetManager(manager).GetAll(), 
				new OrganizationManager(manager).GetAll(),
				manager.UserContext.Config.HelpDeskModeGroup,
				false,
				false
			);
            return manager;
        }
        #endregion

        #region Users

		/// <summary>
		/// Returns the first active administrator
		/// </summary>
		/// <returns></returns>
		internal static Commons.Entity.User GetFirstAdminUser()
		{
			var cache = Container.Resolve<ICacheContainer>(new ResolverOverride[] { });

			// Matches active users who belong to project group 2. Returns null when none exist.
			return cache.Users.Find(u => u.Active && u.ProjectGroups.Where(p => p.ProjectGroupId == Constants.GlobalGroupAdministrators && p.UserId == u.Id).Any());
		}

        /// <summary>
        /// Returns the system account
        /// </summary>
        /// <returns></returns>
        internal static Commons.Entity.User GetSystemAccount()
        {
            var cache = Container.Resolve<ICacheContainer>(new ResolverOverride[] { });

            // Id -2 is looked up in the user cache. When absent, a new in-memory user is built and
            // not stored anywhere.
            var user = cache.Users.Find(u => u.Id == -2);

            if (user == null)
            {
                // The placeholder sets only its id and names. The three assignments below then
                // fill in timezone, language and culture, and every other field keeps its type
                // default.
                user = new Commons.Entity.User { Id = -2, Firstname = "System", Surname = "Account" };
            }

			// Timezone, language and culture are overwritten from configuration on every call,
			// even for the cached user.
			user.Timezone = Config.DefaultTimeZoneId.Id;
			user.Language = Config.DefaultCultureName;
			// Language and Culture both receive the same culture name from configuration.
			user.Culture = Config.DefaultCultureName;

            return user;
        }

		#endregion

		#region Context Helper

		public static UserContext BuildUserContext(Commons.Entity.User user)
        {
            return new UserContext { ResourceManager = Solvalix.Gemini.Business.ResourceManager.Instance, User = new UserManager(Cache(), UserContext(), GeminiContext()).Convert(user), Config = Config, Url = user.Url ?? Config.Url, AssetsUrl = Config.CDN.HasValue() ? Config.CDN : user.Url + "assets" };
        }

		/// <summary>
		/// A new cache container is resolved on each call; its registration has no lifetime
		/// manager.
		/// </summary>
		public static ICacheContainer Cache()
		{
			return Container.Resolve<ICacheContainer>(new ResolverOverride[] { });
		}

		/// <summary>
		/// Every call resolves a fresh set of business services from the container. Adding a
		/// service here also requires a matching container registration, or Resolve will fail.
		/// </summary>
		public static Solvalix.Gemini.Contracts.GeminiContext GeminiContext()
		{
			//this is very important, change here = change everywhere
			var ctx = new Solvalix.Gemini.Contracts.GeminiContext
			{
				Users = Container.Resolve<Solvalix.Gemini.Contracts.Business.IUsers>(new ResolverOverride[] { }),
				Components = Container.Resolve<Solvalix.Gemini.Contracts.Business.IComponents>(new ResolverOverride[] { }),
				Issues = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssues>(new ResolverOverride[] { }),
				IssueComments = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssueComments>(new ResolverOverride[] { }),
				SourceControlFiles = Container.Resolve<Solvalix.Gemini.Contracts.Business.ISourceControlFiles>(new ResolverOverride[] { }),
				IssueWatchers = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssueWatchers>(new ResolverOverride[] { }),
				Meta = Container.Resolve<Solvalix.Gemini.Contracts.Business.IMeta>(new ResolverOverride[] { }),
				Projects = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjects>(new ResolverOverride[] { }),
				Expletives = Container.Resolve<Solvalix.Gemini.Contracts.Business.IExpletives>(new ResolverOverride[] { }),
				Versions = Container.Resolve<Solvalix.Gemini.Contracts.Business.IVersions>(new ResolverOverride[] { }),
				ProjectGroups = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectGroups>(new ResolverOverride[] { }),
				ActiveDirectory = Container.Resolve<Solvalix.Gemini.Contracts.Business.IActiveDirectoryGroups>(new ResolverOverride[] { }),
				Organizations = Container.Resolve<Solvalix.Gemini.Contracts.Business.IOrganizations>(new ResolverOverride[] { }),
				SystemMessages = Container.Resolve<Solvalix.Gemini.Contracts.Business.ISystemMessages>(new ResolverOverride[] { }),
				IssueWidgetStore = Container.Resolve<Solvalix.Gemini.Business.IssueWidgets>(new ResolverOverride[] { }),
				UserWidgetStore = Container.Resolve<Solvalix.Gemini.Business.UserWidgets>(new ResolverOverride[] { }),
				GlobalConfigurationWidgetStore = Container.Resolve<Solvalix.Gemini.Business.GlobalConfigurationWidgets>(new ResolverOverride[] { }),
				CustomFields = Container.Resolve<Solvalix.Gemini.Contracts.Business.ICustomFields>(new ResolverOverride[] { }),
				IssueLinks = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssueLinks>(new ResolverOverride[] { }),
				IssueVotes = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssueVotes>(new ResolverOverride[] { }),
				ProjectAudits = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectAudits>(new ResolverOverride[] { }),
				IssueAudits = Container.Resolve<Solvalix.Gemini.Contracts.Business.IIssueAudits>(new ResolverOverride[] { }),
				CodeCommits = Container.Resolve<Solvalix.Gemini.Contracts.Business.ICodeCommits>(new ResolverOverride[] { }),
				ProjectTemplates = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectTemplates>(new ResolverOverride[] { }),
				NavigationCards = Container.Resolve<Solvalix.Gemini.Contracts.Business.INavigationCards>(new ResolverOverride[] { } ),
				Chats = Container.Resolve<Solvalix.Gemini.Contracts.Business.IChats>(new ResolverOverride[] { }),
				ProjectLabels = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectLabels>(new ResolverOverride[] { }),
				SharedViews = Container.Resolve<Solvalix.Gemini.Contracts.Business.ISharedViews>(new ResolverOverride[] { }),
                PlannerViews = Container.Resolve<Solvalix.Gemini.Contracts.Business.IPlannerViews>(new ResolverOverride[] { }),
                UserIssuesViews = Container.Resolve<Solvalix.Gemini.Contracts.Business.IUserIssuesViews>(new ResolverOverride[] { }),
				Tests = Container.Resolve<Solvalix.Gemini.Contracts.Business.ITests>(new ResolverOverride[] { }),
				ProjectDocuments = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectDocuments>(new ResolverOverride[] { }),
				ProjectDefaultValues = Container.Resolve<Solvalix.Gemini.Contracts.Business.IProjectDefaultValues>(new ResolverOverride[] { }),
				Permissions = Container.Resolve<Solvalix.Gemini.Contracts.Business.IPermissions>(new ResolverOverride[] { }),
				ReportPermissions = Container.Resolve<Solvalix.Gemini.Contracts.Business.IReportPermissions>(new ResolverOverride[] { }),
				SLAs = Container.Resolve<Solvalix.Gemini.Contracts.Business.ISLAs>( new ResolverOverride[] { }),
				Calendars = Container.Resolve<Solvalix.Gemini.Contracts.Business.ICalendars>( new ResolverOverride[] { }),
				RulesActions = Container.Resolve<Solvalix.Gemini.Contracts.Business.IRulesActions>(new ResolverOverride[] { }),
				Languages = Container.Resolve<Solvalix.Gemini.Contracts.Business.ILanguages>(new ResolverOverride[] { }),
                TranslationContents = Container.Resolve<Solvalix.Gemini.Contracts.Business.ITranslationContents>(new ResolverOverride[] { }),
				EnquiryMailboxes = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IEnquiryMailboxes>(),
				EnquirySmtpServers = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IEnquirySmtpServers>(),
				EnquiryQueues = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IEnquiryQueues>(),
				MatchExpressions = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IMatchExpressions>(),
				TemplatedContent = Container.Resolve<Solvalix.Gemini.Contracts.Business.ITemplatedContent>(),
				Enquiries = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IEnquiries>(),
				MailboxMessages = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IMailboxMessages>(),
				BreezeCloseTicketOptionsBusiness = Container.Resolve<Solvalix.Gemini.Contracts.Breeze.IBreezeCloseTicketOptionsBusiness>(),
				Config = Config
			};
			
			// Config is a reference taken when the context is built. A GeminiContext built before
			// RefreshConfig keeps pointing at the previous configuration object.
			return ctx;
		}

        /// <summary>
        /// Builds a fresh manager for each log call. LogException wraps this in try/catch because
        /// building it can fail.
        /// </summary>
        public static LogManager LogManager()
        {
            // Because UserContext() is used, the log entry is built with the current request's
            // context, or a new empty one when resolution yields null.
            var manager = new LogManager(Cache(), UserContext(), GeminiContext());
            return manager;
        }

		#endregion

		#region Unity & Callback

		/// <summary>
		/// Called only from Application_Start. It builds the container, registers every type,
		/// chooses the cache manager from appSettings, and publishes the result through the static
		/// Container before returning it.
		/// </summary>
		private IUnityContainer GetUnityContainer()
		{
			// Only configuration, its repository, UserContext and the web cache manager have
			// lifetime managers. Every other type is created anew on each resolve.
			var container = new UnityContainer()
				.RegisterType<IPermissions, Solvalix.Gemini.Business.Permissions>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IPermissionRepository, Solvalix.Gemini.Data.Security.PermissionRepository>()
				// configuration
				.RegisterType<IConfiguration, Solvalix.Gemini.Business.ConfigurationManager>(new ContainerControlledLifetimeManager())
				.RegisterType<Solvalix.Gemini.Contracts.IConfigurationRepository, Solvalix.Gemini.Data.Configuration.ConfigurationRepository>(new ContainerControlledLifetimeManager())
				.RegisterType<Solvalix.Gemini.Commons.UserContext>(new HttpContextLifetimeManager<UserContext>())
				// cache
				.RegisterType<ICacheContainer, Solvalix.Gemini.Caching.CacheContainer>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IPermissionsCache, Solvalix.Gemini.Caching.PermissionSetCache>()

				.RegisterType<IUserCache, Solvalix.Gemini.Caching.UserCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IProjectCache, Solvalix.Gemini.Caching.ProjectCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IComponentCache, Solvalix.Gemini.Caching.ComponentCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IVersionCache, Solvalix.Gemini.Caching.VersionCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IProjectTemplateCache, Solvalix.Gemini.Caching.ProjectTemplateCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.ICustomFieldCache, Solvalix.Gemini.Caching.CustomFieldCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IMetaCache, Solvalix.Gemini.Caching.MetaCache>()

				.RegisterType<Solvalix.Gemini.Contracts.Caching.IProjectGroupCache, Solvalix.Gemini.Caching.ProjectGroupCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IOrganizationCache, Solvalix.Gemini.Caching.OrganizationCache>()

				.RegisterType<Solvalix.Gemini.Contracts.Caching.IProjectLabelCache, Solvalix.Gemini.Caching.ProjectLabelCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IProjectDefaultValueCache, Solvalix.Gemini.Caching.ProjectDefaultValueCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IHtmlTemplateCache, Solvalix.Gemini.Caching.HtmlTemplateCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IExpletivesCache, Solvalix.Gemini.Caching.ExpletivesCache>()
                .RegisterType<Solvalix.Gemini.Contracts.Caching.ISLACache, Solvalix.Gemini.Caching.SLACache>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ISLAs, Solvalix.Gemini.Business.SLA.SLAs>()
                .RegisterType<Solvalix.Gemini.Contracts.Data.ISLARepository, Solvalix.Gemini.Data.System.SLARepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.ICalendarCache, Solvalix.Gemini.Caching.CalendarCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ICalendars, Solvalix.Gemini.Business.SLA.Calendars>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ISlaCalendarRepository, Solvalix.Gemini.Data.System.SlaCalendarRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.ILanguageCache, Solvalix.Gemini.Caching.LanguageCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.System.ILanguageRepository, Solvalix.Gemini.Data.System.LanguageRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ILanguages, Solvalix.Gemini.Business.Languages>()
                .RegisterType<Solvalix.Gemini.Contracts.Caching.ITranslationContentCache, Solvalix.Gemini.Caching.TranslationContentCache>()
                .RegisterType<Solvalix.Gemini.Contracts.Data.System.ITranslationContentRepository, Solvalix.Gemini.Data.System.TranslatedContentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ITranslationContents, Solvalix.Gemini.Business.TranslationContents>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IRulesActionsCache, Solvalix.Gemini.Caching.RulesActionsCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IRulesActionsRepository, Solvalix.Gemini.Data.System.RulesActionsRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IRulesActions, Solvalix.Gemini.Business.SLA.RulesActionss>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IExpletives, Solvalix.Gemini.Business.Expletives>()
				// repository
				.RegisterType<IUsers, Solvalix.Gemini.Business.Users>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IUserRepository, Solvalix.Gemini.Data.Users.UserRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectTemplateRepository, Solvalix.Gemini.Data.Projects.ProjectTemplateRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectTemplates, Solvalix.Gemini.Business.ProjectTemplates>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectAuditRepository, Solvalix.Gemini.Data.Projects.ProjectAuditRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectAudits, Solvalix.Gemini.Business.ProjectAudits>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ICodeCommitRepository, Solvalix.Gemini.Data.Issues.CodeCommitRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ICodeCommits, Solvalix.Gemini.Business.CodeCommits>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueAuditRepository, Solvalix.Gemini.Data.Issues.IssueAuditRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueAudits, Solvalix.Gemini.Business.IssueAudits>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueVoteRepository, Solvalix.Gemini.Data.Issues.IssueVoteRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueVotes, Solvalix.Gemini.Business.IssueVotes>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueWatcherRepository, Solvalix.Gemini.Data.Issues.IssueWatcherRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueWatchers, Solvalix.Gemini.Business.IssueWatchers>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ISourceControlFileRepository, Solvalix.Gemini.Data.Issues.SourceControlFileRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ISourceControlFiles, Solvalix.Gemini.Business.SourceControlFiles>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueCommentRepository, Solvalix.Gemini.Data.Issues.IssueCommentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueComments, Solvalix.Gemini.Business.IssueComments>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueRepository, Solvalix.Gemini.Data.Issues.IssueRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssues, Solvalix.Gemini.Business.Issues>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectRepository, Solvalix.Gemini.Data.Projects.ProjectRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjects, Solvalix.Gemini.Business.Projects>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IComponentRepository, Solvalix.Gemini.Data.Projects.ComponentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IComponents, Solvalix.Gemini.Business.Components>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ICustomFieldRepository, Solvalix.Gemini.Data.CustomFields.CustomFieldRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ICustomFields, Solvalix.Gemini.Business.CustomFields>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IVersionRepository, Solvalix.Gemini.Data.Projects.VersionRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IVersions, Solvalix.Gemini.Business.Versions>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectLabelRepository, Solvalix.Gemini.Data.Projects.ProjectLabelRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectLabels, Solvalix.Gemini.Business.ProjectLabels>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectDefaultValueRepository, Solvalix.Gemini.Data.Projects.ProjectDefaultValueRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectDefaultValues, Solvalix.Gemini.Business.ProjectDefaultVals>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectDocumentRepository, Solvalix.Gemini.Data.Projects.ProjectDocumentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectDocuments, Solvalix.Gemini.Business.ProjectDocuments>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueLinkRepository, Solvalix.Gemini.Data.Issues.IssueLinkRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueLinks, Solvalix.Gemini.Business.IssueLinks>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueAttachmentRepository, Solvalix.Gemini.Data.Issues.IssueAttachmentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueTimeTrackingRepository, Solvalix.Gemini.Data.Issues.IssueTimeTrackingRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.INavigationCardRepository, Solvalix.Gemini.Data.System.NavigationCardRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.INavigationCards, Solvalix.Gemini.Business.NavigationCards>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.INavigationCardCache, Solvalix.Gemini.Caching.NavigationCardCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IOptOutEmailsRepository, Solvalix.Gemini.Data.System.OptOutEmailsRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IChatRepository, Solvalix.Gemini.Data.System.ChatRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IChats, Solvalix.Gemini.Business.Chats>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IMetaRepository, Solvalix.Gemini.Data.Meta.MetaRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IMeta, Solvalix.Gemini.Business.Meta>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IActiveDirectoryGroupRepository, Solvalix.Gemini.Data.Security.ActiveDirectoryGroupRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IActiveDirectoryGroups, Solvalix.Gemini.Business.ActiveDirectoryGroups>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IProjectGroupRepository, Solvalix.Gemini.Data.Security.ProjectGroupRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IProjectGroups, Solvalix.Gemini.Business.ProjectGroups>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IOrganizationRepository, Solvalix.Gemini.Data.Security.OrganizationRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IOrganizations, Solvalix.Gemini.Business.Organizations>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ISystemMessageRepository, Solvalix.Gemini.Data.System.SystemMessageRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ISystemMessages, Solvalix.Gemini.Business.SystemMessages>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IIssueWidgetDataRepository, Solvalix.Gemini.Data.Issues.IssueWidgetDataRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IIssueWidgetStore, Solvalix.Gemini.Business.IssueWidgets>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IUserWidgetDataRepository, Solvalix.Gemini.Data.Users.UserWidgetDataRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IUserWidgetStore, Solvalix.Gemini.Business.UserWidgets>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IGlobalConfigurationWidgetDataRepository, Solvalix.Gemini.Data.Users.GlobalConfigurationWidgetDataRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IGlobalConfigurationWidgetStore, Solvalix.Gemini.Business.GlobalConfigurationWidgets>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ITimerAppRepository, Solvalix.Gemini.Data.System.TimerAppRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ITimerApps, Solvalix.Gemini.Business.TimerApps>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ISharedViewRepository, Solvalix.Gemini.Data.System.SharedViewRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ISharedViews, Solvalix.Gemini.Business.SharedViews>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.ISharedViewCache, Solvalix.Gemini.Caching.SharedViewCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IPlannerViewRepository, Solvalix.Gemini.Data.System.PlannerViewRepository>()
                .RegisterType<Solvalix.Gemini.Contracts.Business.IPlannerViews, Solvalix.Gemini.Business.PlannerViews>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IUserIssuesViewRepository, Solvalix.Gemini.Data.Users.UserIssuesViewRepository>()
                .RegisterType<Solvalix.Gemini.Contracts.Business.IUserIssuesViews, Solvalix.Gemini.Business.UserIssuesViews>()
                .RegisterType<Solvalix.Gemini.Contracts.Data.ITestRepository, Solvalix.Gemini.Data.Tests.TestRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.ITests, Solvalix.Gemini.Business.Tests>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IReportPermissionRepository, Solvalix.Gemini.Data.Security.ReportPermissionRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.IReportPermissionsCache, Solvalix.Gemini.Caching.ReportPermissionsCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IReportPermissions, Solvalix.Gemini.Business.ReportPermissions>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IAlertTemplateRepository, Solvalix.Gemini.Data.System.AlertTemplateRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IAlertTemplates, Solvalix.Gemini.Business.AlertTemplates>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.IWebNodeRepository, Solvalix.Gemini.Data.System.WebNodeRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Business.IWebNodes, Solvalix.Gemini.Business.WebNodes>()
				// breeze repositories
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryRepository, Solvalix.Gemini.Data.Breeze.EnquiryRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryMailboxRepository,Solvalix.Gemini.Data.Breeze.EnquiryMailboxRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IMailboxMessageRepository,Solvalix.Gemini.Data.Breeze.MailboxMessageRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryQueueRepository, Solvalix.Gemini.Data.Breeze.EnquiryQueueRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquirySmtpServerRepository, Solvalix.Gemini.Data.Breeze.EnquirySmtpServerRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IMatchExpressionRepository, Solvalix.Gemini.Data.Breeze.MatchExpressionRepository>()
				// breeze business
				.RegisterType<Solvalix.Gemini.Contracts.Business.ITemplatedContent, Solvalix.Gemini.Business.TemplatedContents>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryConfiguration, Solvalix.Gemini.Business.Breeze.EnquiryConfiguration>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiries, Solvalix.Gemini.Business.Breeze.Enquiries>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IMailboxMessages, Solvalix.Gemini.Business.Breeze.MailboxMessages>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryMailboxes, Solvalix.Gemini.Business.Breeze.EnquiryMailboxes>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquiryQueues, Solvalix.Gemini.Business.Breeze.EnquiryQueues>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IEnquirySmtpServers, Solvalix.Gemini.Business.Breeze.EnquirySmtpServers>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IMatchExpressions, Solvalix.Gemini.Business.Breeze.MatchExpressions>()
				.RegisterType<Solvalix.Gemini.Contracts.Data.ITemplatedContentRepository, Solvalix.Gemini.Data.System.TemplatedContentRepository>()
				.RegisterType<Solvalix.Gemini.Contracts.Caching.ITemplateContentCache, Solvalix.Gemini.Caching.TemplatedContentCache>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IBreezeCloseTicketOptionsBusiness, Solvalix.Gemini.Business.Breeze.BreezeCloseTicketOptionsBusiness>()
				.RegisterType<Solvalix.Gemini.Contracts.Breeze.IBreezeCloseTicketOptionsRepository, Solvalix.Gemini.Data.Breeze.BreezeCloseTicketOptionsRepository>();

			// Only the exact value "RedisCacheManager" selects Redis. Missing, empty or any other
			// value selects the in-process web cache.
			string cacheManager = ConfigurationManager.AppSettings["solvalix.cacheprovider"];
		    // The comparison is ordinal and case-sensitive, so "rediscachemanager" in lower case
		    // selects the web cache.
		    if (!String.IsNullOrEmpty(cacheManager) && cacheManager == "RedisCacheManager")
		    {
                // Registered without a lifetime manager, so each resolve creates a new Redis cache
                // manager.
                container.RegisterType<Solvalix.Foundation.Contracts.ICacheManager, Solvalix.Gemini.Caching.RedisCacheManager>(); 
		    }
		    else
		    {
                // One instance is shared for the container's lifetime.
                container.RegisterType<Solvalix.Foundation.Contracts.ICacheManager, Solvalix.Foundation.Caching.WebCacheManager>(new ContainerControlledLifetimeManager());    
		    }
                        
			// The static Container is assigned only after all registrations. Static helpers such
			// as GeminiContext() cannot be used before this point.
			Container = container;

			return container;
		}
		
		#region Update Config

		/// <summary>
		/// Replacing the configuration reloads licensing, since the licence data is kept in static
		/// properties.
		/// </summary>
		public static void RefreshConfig(GeminiConfiguration config)
        {
            Config = config;	
            // Licensing is reloaded only after Config is replaced, so a failure in LoadLicensing
            // leaves the new Config in place with the previous licence values.
            LoadLicensing();
        }
		#endregion
		
		#endregion

		#region Api

		private static void ConfigureApi(HttpConfiguration config)
		{
			// Message handlers run in the order added. Method override runs first, so
			// authentication and compression see the overridden verb.
			config.MessageHandlers.Add(new MethodOverrideHandler());

			var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
			jsonSerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.IsoDateTimeConverter());
			jsonSerializerSettings.NullValueHandling = NullValueHandling.Include;

			// Replaces the first formatter, the default JSON one, with a JSONP-capable formatter
			// using ISO dates and including null values.
			config.Formatters[0] = new JsonpFormatter(jsonSerializerSettings);
			// "?format=xml" forces an XML response regardless of the Accept header.
			config.Formatters.XmlFormatter.MediaTypeMappings.Add(new QueryStringMapping("format", "xml", "application/xml"));

			config.MessageHandlers.Add(new ApiAuthenticationHandler());

			// Added last, so compression runs innermost, around the controller's response.
			config.MessageHandlers.Add(new CompressHandler());
		}

		#endregion

		#region License

		/// <summary>
		/// Licence and summary are static. Both Application_Start and RefreshConfig call this
		/// method to reload them.
		/// </summary>
		public static void LoadLicensing()
		{
			// A new LicenseManager is created on each load. Nothing is carried over from the
			// previous load except the static properties it overwrites.
			var lm = new Solvalix.Gemini.Infrastructure.LicenseManager();

			// If GetGeminiLicense throws, neither property changes and the exception reaches the
			// caller. During start-up that stops Application_Start before the template import, and
			// AppsInit stays false.
			GeminiLicense = lm.GetGeminiLicense();
            LicenseSummary = lm.GetProductLicenseSummary();
        }
        #endregion

        #region WebNode
        internal static IWebNodes GetWebNode()
        {
            // Resolved fresh on each call. Application_End uses it to remove this process's entry,
            // keyed by GUID.
            return Container.Resolve<IWebNodes>(new ResolverOverride[] {});
        }
        #endregion
	}
}
