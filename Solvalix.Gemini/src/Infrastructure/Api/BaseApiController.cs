/*
 * Sets up the per-request state shared by the API controllers. Initialize reads the device header,
 * resolves and authenticates the caller, and builds a UserContext that it publishes in the request
 * items. It then constructs every manager from the same cache, user context and Gemini context.
 * Derived actions use these managers, the Notify helpers (which end the request by throwing an
 * HttpResponseException with a status code) and the transaction helpers (which act on the session
 * from SessionManager). Initialize must finish before any manager property is used, because each
 * one is null until then.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.Utility;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Managers.Breeze;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Foundation.Utility.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class BaseApiController : ApiController
    {        
        /// <summary>
        /// Chooses between PC and mobile handling; Initialize sets it from the optional device
        /// request header.
        /// </summary>
        protected enum Device
        {
            PC,
            Mobile
        }

        /// <summary>
        /// Set once per request in Initialize; it stays PC unless the first device header value
        /// converts to another member.
        /// </summary>
        protected Device UserDevice { get; private set; }
        
        /// <summary>
        /// A single cache instance that is handed to every manager constructed in Initialize.
        /// </summary>
        protected Gemini.Contracts.Caching.ICacheContainer Cache { get; set; }
        protected Gemini.Contracts.GeminiContext GeminiContext { get; private set; }

        protected UserContext UserContext { get; private set; }
        /// <summary>
        /// Null when no user could be resolved; a non-null user is not necessarily authenticated,
        /// which IsAuthenticated reports separately.
        /// </summary>
        public UserDto CurrentUser { get; protected set; }
        /// <summary>
        /// Outside Windows authentication, true only when a user was found, the supplied secret
        /// matched the password bytes or the API key, and the user is active.
        /// </summary>
        public bool IsAuthenticated { get; private set; }
        protected IssueManager IssueManager { get; private set; }
        protected UserManager UserManager { get; private set; }
        protected LogManager LogManager { get; private set; }
        protected ProjectManager ProjectManager { get; private set; }
        protected ProjectLabelManager ProjectLabelManager { get; private set; }
        protected ProjectTemplateManager ProjectTemplateManager { get; set; }
        protected VersionManager VersionManager { get; private set; }
        protected MetaManager MetaManager { get; private set; }
        protected CustomFieldManager CustomFieldManager { get; private set; }
        protected GridManager GridManager { get; set; }

        protected NavigationCardsManager NavigationCardsManager { get; set; }

        protected ItemFilterManager ItemFilterManager { get; set; }
        
        protected SharedViewManager SharedViewManager { get; set; }

        protected PermissionsManager PermissionsManager { get; set; }

        protected ComponentManager ComponentManager { get; set; }

        protected TimeTrackingManager TimeTrackingManager { get; set; }

        protected ProjectDocumentManager ProjectDocumentManager { get; set; }

        protected ProjectGroupManager ProjectGroupManager { get; set; }

        protected OrganizationManager OrganizationManager { get; set; }
        
        protected internal PermissionSetManager PermissionSetManager { get; set; }

        protected CalendarManager CalendarManager { get; set; }

        protected Infrastructure.Breeze.EnquiryManager EnquiryManager { get; set; }

        protected EnquiryMailboxManager EnquiryMailboxManager { get; set; }

        protected EnquiryQueueManager EnquiryQueueManager { get; set; }

        protected EnquirySmtpServerManager EnquirySmtpServerManager { get; set; }
        
        protected override void Initialize(HttpControllerContext controllerContext)
        {
            // Starting from PC means a missing, null or empty device header leaves the PC default
            // in place.
            UserDevice = Device.PC; //PC
            IEnumerable<string> devices = null;
            if (controllerContext.Request.Headers != null)
            {
                //two cases here. If API is called from a phone/mobile device, client should send a device header = mobile
                //If its not provided, or not mobile then default to PC view
                if (controllerContext.Request.Headers.TryGetValues("device", out devices))
                {
                    if (devices != null && devices.Any())
                    {
                        // Only the first header value is used, and Device.PC is passed as the
                        // fallback for the conversion.
                        UserDevice = devices.First().ToEnum<Device>(Device.PC);
                    }
                }
            }
                        
            // Under Windows authentication the host identity name selects the user and no secret
            // is checked here; the user counts as authenticated only if found, with an Id other
            // than -1, and active.
            if (GeminiApp.Config.IsWindowsAuthentication)
            {
                GeminiContext = GeminiApp.GeminiContext();
                Cache = GeminiApp.Cache();
                CurrentUser = new UserManager(Cache, null, GeminiContext).Get(User.Identity.Name);
                IsAuthenticated = CurrentUser != null && CurrentUser.Entity.Id != -1 && CurrentUser.Entity.Active;                
            }
            else
            {
                // The header parameter is base64-decoded with the platform default encoding into
                // "username:secret"; Convert.FromBase64String throws on a parameter that is not
                // valid base64.
                if(controllerContext.Request.Headers.Authorization != null && controllerContext.Request.Headers.Authorization.Parameter != null)
                {
                    var cred = System.Text.Encoding.Default.GetString(Convert.FromBase64String(controllerContext.Request.Headers.Authorization.Parameter));

                    GeminiContext = GeminiApp.GeminiContext();                    
                    Cache = GeminiApp.Cache();

                    // The split is at the last colon, so the username may contain colons but the
                    // secret may not; for "jo:k:ey" the username is "jo:k" and the secret "ey".
                    // With no colon, no user is looked up and IsAuthenticated stays false.
                    int seperator = cred.LastIndexOf(':');

                    if (seperator != -1)
                    {
                        var username = cred.Substring(0, cred.LastIndexOf(':'));

                        //decode base 64 if we get a auth str pass
                        bool isApiKey = false;
                        string apiKey = null;

                        byte[] userPassword = null;
                        // A secret that is valid base64 is treated as a password whose decoded
                        // bytes are compared below, with its raw text kept as a possible API key;
                        // if decoding throws, the secret can only be an API key.
                        try
                        {
                            userPassword = Convert.FromBase64String(cred.Substring(seperator + 1));
                            apiKey = cred.Substring(seperator + 1);
                        }
                        catch
                        {                            
                            apiKey = cred.Substring(seperator + 1);
                            isApiKey = true;
                        }

                        // The user is looked up by name alone; if none is found, IsAuthenticated
                        // stays false.
                        CurrentUser = new UserManager(Cache, null, GeminiContext).Get(username);

                        if (CurrentUser != null)
                        {
                            if (isApiKey)
                            {
                                // An API key must be non-empty, match the stored key exactly, and
                                // belong to an active user.
                                IsAuthenticated = apiKey.HasValue() && apiKey == CurrentUser.Entity.ApiKey && CurrentUser.Entity.Active;
                            }
                            else
                            {
                                // The lengths must be equal before the byte-by-byte comparison
                                // with the stored password; on failure the same text is tried as
                                // an API key, so a key that happens to be valid base64 still
                                // authenticates.
                                IsAuthenticated = userPassword.Length == CurrentUser.Entity.Password.Length && userPassword.SequenceEqual(CurrentUser.Entity.Password) && CurrentUser.Entity.Active;

                                if(!IsAuthenticated)
                                    IsAuthenticated = apiKey.HasValue() && apiKey == CurrentUser.Entity.ApiKey && CurrentUser.Entity.Active;
                            }                            
                        }
                    }
                }
                else
                {
                    // Without an Authorization parameter, the same "username:secret" format is
                    // accepted from an "auth" query parameter.
                    var queryNameValuePairs = controllerContext.Request.GetQueryNameValuePairs();

                    if (queryNameValuePairs != null && queryNameValuePairs.Any())
                    {
                        // The key is matched case-insensitively; FirstOrDefault on key/value pairs
                        // yields a default pair with a null Key when no "auth" entry exists, which
                        // the next check relies on.
                        var authStr = queryNameValuePairs.FirstOrDefault(q => string.Compare(q.Key, "auth", StringComparison.InvariantCultureIgnoreCase) == 0);

                        if (authStr.Key != null && authStr.Value != null)
                        {
                            // Decoded and checked exactly as in the header branch: the last colon
                            // splits username and secret, a base64 secret is tried as password
                            // bytes and then as API key, and any other secret only as API key.
                            var cred = System.Text.Encoding.Default.GetString(Convert.FromBase64String(authStr.Value));

                            GeminiContext = GeminiApp.GeminiContext();

                            Cache = GeminiApp.Cache();

                            int seperator = cred.LastIndexOf(':');

                            if (seperator != -1)
                            {
                                var username = cred.Substring(0, cred.LastIndexOf(':'));

                                //decode base 64 if we get a auth str pass
                                bool isApiKey = false;
                                string apiKey = null;

                                byte[] userPassword = null;

                                try
                                {
                                    userPassword = Convert.FromBase64String(cred.Substring(seperator + 1));
                                    apiKey = cred.Substring(seperator + 1);
                                }
                                catch
                                {
                                    apiKey = cred.Substring(seperator + 1);
                                    isApiKey = true;
                                }

                                CurrentUser = new UserManager(Cache, null, GeminiContext).Get(username);

                                if (CurrentUser != null)
                                {
                                    if (isApiKey)
                                    {
                                        IsAuthenticated = apiKey.HasValue() && apiKey == CurrentUser.Entity.ApiKey && CurrentUser.Entity.Active;
                                    }
                                    else
                                    {
                                        IsAuthenticated = userPassword.Length == CurrentUser.Entity.Password.Length && userPassword.SequenceEqual(CurrentUser.Entity.Password) && CurrentUser.Entity.Active;

                                        if (!IsAuthenticated)
                                            IsAuthenticated = apiKey.HasValue() && apiKey == CurrentUser.Entity.ApiKey && CurrentUser.Entity.Active;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // A request with neither credentials nor a query string only obtains the
                        // context and cache, leaving CurrentUser null and IsAuthenticated false.
                        GeminiContext = GeminiApp.GeminiContext();
                        Cache = GeminiApp.Cache();
                    }
                }
            }

            // Thread culture follows any resolved user even when authentication failed, so
            // formatting for the rest of the request uses that user's culture.
            if (CurrentUser != null)
            {
                Thread.CurrentThread.CurrentCulture = CurrentUser.CultureInfo;
                Thread.CurrentThread.CurrentUICulture = CurrentUser.CultureInfo;
            }

            // Covers the path that sets no cache above, which is a query string that has no auth
            // entry.
            if (Cache == null)
            {
                Cache = GeminiApp.Cache();
            }
            
            // AssetsUrl uses the configured CDN when one is set, otherwise the site's assets path
            // with the trailing slash removed.
            UserContext = new UserContext
            {
                User = CurrentUser,
                ResourceManager = Business.ResourceManager.Instance,
                Config = GeminiApp.Config,
                Url = HttpHelper.GetWebsiteUrl(),
                AssetsUrl = GeminiApp.Config.CDN.HasValue() ? GeminiApp.Config.CDN : HttpHelper.GetWebsiteUrl("assets").TrimEnd('/')
            };
            
            // IsAuthenticated is copied into the context so code holding only the UserContext can
            // see the outcome.
            UserContext.IsAuthenticated = IsAuthenticated;
                        
            // Stored in the request items under the type's assembly-qualified name, so other code
            // in the same request can retrieve this UserContext.
            System.Web.HttpContext.Current.Items[typeof(UserContext).AssemblyQualifiedName] = UserContext;

            // Obtained again on every path, replacing any value set in the branches above, so each
            // request ends with a context whatever branch ran.
            GeminiContext = GeminiApp.GeminiContext();

            // Copies the site URL computed for the UserContext onto the user entity.
            if (CurrentUser != null)
                CurrentUser.Entity.Url = UserContext.Url;

            // Every manager below is given the same cache, UserContext and GeminiContext instances
            // built above.
            IssueManager = new IssueManager(Cache, UserContext, GeminiContext);
            UserManager = new UserManager(Cache, UserContext, GeminiContext);
            LogManager = new LogManager(Cache, UserContext, GeminiContext);
            ProjectManager = new ProjectManager(Cache, UserContext, GeminiContext);
            VersionManager = new VersionManager(Cache, UserContext, GeminiContext);
            ComponentManager = new ComponentManager(Cache, UserContext, GeminiContext);
            MetaManager = new MetaManager(Cache, UserContext, GeminiContext);
            CustomFieldManager = new CustomFieldManager(Cache, UserContext, GeminiContext);
            GridManager = new GridManager(Cache, UserContext, GeminiContext);
            PermissionSetManager = new PermissionSetManager(Cache, UserContext, GeminiContext);
            OrganizationManager = new OrganizationManager(Cache, UserContext, GeminiContext);
            // PermissionsManager takes the types, permission sets and organizations, so
            // MetaManager, PermissionSetManager and OrganizationManager must be constructed before
            // this line; CurrentUser may still be null here.
            PermissionsManager = new PermissionsManager(CurrentUser, MetaManager.TypeGetAll(), PermissionSetManager.GetAll(), OrganizationManager.GetAll(), GeminiApp.Config.HelpDeskModeGroup, false, true);
            // Attached to the UserContext before the remaining managers are constructed with it.
            UserContext.PermissionsManager = PermissionsManager;
            ProjectTemplateManager = new ProjectTemplateManager(Cache, UserContext, GeminiContext);
            NavigationCardsManager = new NavigationCardsManager(Cache, UserContext, GeminiContext);
            ItemFilterManager = new ItemFilterManager(Cache, UserContext, GeminiContext);
            SharedViewManager = new SharedViewManager(Cache, UserContext, GeminiContext);
            ProjectLabelManager = new ProjectLabelManager(Cache, UserContext, GeminiContext);
            TimeTrackingManager = new TimeTrackingManager(Cache, UserContext, GeminiContext);
            ProjectDocumentManager = new ProjectDocumentManager(Cache, UserContext, GeminiContext);
            ProjectGroupManager = new ProjectGroupManager(Cache, UserContext, GeminiContext);
            CalendarManager = new CalendarManager(Cache, UserContext, GeminiContext);
            EnquiryManager = new Infrastructure.Breeze.EnquiryManager(Cache, UserContext, GeminiContext);
            EnquiryMailboxManager = new EnquiryMailboxManager(Cache, UserContext, GeminiContext);
            EnquirySmtpServerManager = new EnquirySmtpServerManager(Cache, UserContext, GeminiContext);
            EnquiryQueueManager = new EnquiryQueueManager(Cache, UserContext, GeminiContext);            

            // Base initialisation runs last, after all request state is in place.
            base.Initialize(controllerContext);
        }

        /// <summary>
        /// A transaction is started only when the session has none or it is inactive; otherwise the
        /// open one is returned, so nested calls share one transaction.
        /// </summary>
        protected NHibernate.ITransaction BeginTransaction()
        {
            var manager = new SessionManager();
            var session = manager.GetSession();

            if (session.Transaction == null || !session.Transaction.IsActive)
            {
                session.BeginTransaction();
            }

            return session.Transaction;
        }

        /// <summary>
        /// Commits only an active transaction; when none is active the call does nothing.
        /// </summary>
        protected void CommitTransaction()
        {
            var manager = new SessionManager();
            var session = manager.GetSession();

            if (session.Transaction != null && session.Transaction.IsActive)
            {
                session.Transaction.Commit();
            }
        }

        /// <summary>
        /// Rolls back any active transaction, then closes the session, ignoring any exception from
        /// closing.
        /// </summary>
        protected void RollbackTransaction()
        {
            var manager = new SessionManager();
            var session = manager.GetSession();

            if (session.Transaction != null && session.Transaction.IsActive)
            {
                session.Transaction.RollbackSafe();
            }

            try
            {
                manager.CloseSession();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each Notify helper throws instead of returning, so code after a call never runs, and the
        /// response carries the status code with the message text as its body.
        /// </summary>
        protected void NotifyNotFound(string message = "Not Found")
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent(message) });
        }

        protected void NotifyForbidden(string message = "Forbidden")
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden) { Content = new StringContent(message) });
        }

        protected void NotifyUnauthorized(string message = "Unauthorized")
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent(message) });
        }

        protected void NotifyNoContent(string message = "No Content. Missing Body?")
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new StringContent(message) });
        }

        protected void NotifyBadRequest(string message = "Bad Request")
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent(message) });
        }

        protected void NotifyError(Exception ex)
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("Internal Server Error") });
        }

        /// <summary>
        /// A missing field is reported as 406 Not Acceptable with "Missing content: " followed by
        /// the field name.
        /// </summary>
        protected void NotifyMissingData(string dataFieldName)
        {
            throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotAcceptable) { Content = new StringContent("Missing content: " + dataFieldName) });
        }

        /// <summary>
        /// Maps a template page type to the manager that handles its items; Reports, Form, Custom
        /// and any value not listed return null, so callers must handle a null result.
        /// </summary>
        protected BaseManager GetManagerForView(ProjectTemplatePageType view)
        {
            BaseManager returnManager = null;

            switch (view)
            {
                case ProjectTemplatePageType.Planner:
                    // Planner gets a new PlannerManager on each call, while the issue-based views
                    // share the IssueManager built in Initialize and Docs uses the
                    // ProjectDocumentManager.
                    returnManager = new PlannerManager(Cache, UserContext, GeminiContext, null);
                    break;
                case ProjectTemplatePageType.IssueList:
                case ProjectTemplatePageType.ProjectDashboard:
                case ProjectTemplatePageType.IssueDetail:
                case ProjectTemplatePageType.IssueEdit:
                case ProjectTemplatePageType.RoadMap:
                case ProjectTemplatePageType.Execution:
                case ProjectTemplatePageType.Kanban:
                    returnManager = IssueManager;
                    break;
                case ProjectTemplatePageType.Reports:
                    //Not handled here - no workflow on these types of pages. they are global or similar
                    break;
                case ProjectTemplatePageType.Docs:
                    returnManager = ProjectDocumentManager;
                    break;
                case ProjectTemplatePageType.Form:
                    //Not handled here - no Form(eg workflow) on these types of pages. they are global or similar
                    break;
                case ProjectTemplatePageType.Custom:
                    //Not handled here - no workflow on these types of pages. they are global or similar
                    break;
            }

            return returnManager;
        }

    }
}
