/*
 * Sets up per-request context for MVC controllers and gives derived controllers shared helpers.
 * Initialize finds the signed-in user from a forms ticket, a Windows identity or claims, or falls
 * back to an anonymous user. It then builds a UserContext, creates managers that all share that
 * context, loads the project, issue and navigation card named by the route, and detects the
 * device. OnActionExecuting rejects cross-origin writes and fills the ViewBag, and
 * OnActionExecuted commits or rolls back the NHibernate session transaction. The other members
 * build JSON responses, check permissions against the loaded project and issue, read query strings
 * and filters, write project audits and render views to strings.
 */
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Contracts;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Utility;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Foundation.Utility.Logging;
using Solvalix.Foundation.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Managers.Breeze;
using Solvalix.Gemini.Models;
using MvcMiniProfiler;
using NHibernate;
using System;
using System.Security.Claims;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Unity;
using Roles = Solvalix.Gemini.Commons.Permissions.Roles;

namespace Solvalix.Gemini.Infrastructure
{
    [ValidateInput(false)]
    public class BaseController : Controller
    {
        /// <summary>
        /// Maps each project template page type to the resource key of its display name. It is
        /// filled once by the static constructor and shared by all controllers.
        /// </summary>
        protected static Dictionary<ProjectTemplatePageType, string> PageNameResourceKeys;
        /// <summary>
        /// Cache container taken from GeminiApp at initialization. Dispose releases it, so a
        /// controller built with the copying constructor shares the cache instance with its source.
        /// </summary>
        protected internal ICacheContainer Cache { get; set; }
        protected internal UserContext UserContext { get; set; }
        protected DeviceContext DeviceContext { get; set; }
        protected internal GeminiConfiguration Config { get { return GeminiApp.Config; } }
        protected internal IssueManager IssueManager { get; private set; }
        protected internal UserManager UserManager { get; private set; }
        protected internal LogManager LogManager { get; private set; }
        protected internal ProjectManager ProjectManager { get; private set; }
        protected internal ProjectLabelManager ProjectLabelManager { get; private set; }
        protected internal ProjectTemplateManager ProjectTemplateManager { get; set; }
        protected internal VersionManager VersionManager { get; private set; }
        protected internal MetaManager MetaManager { get; private set; }
        protected internal CustomFieldManager CustomFieldManager { get; private set; }
        protected internal GridManager GridManager { get; set; }
        protected internal NavigationCardsManager NavigationCardsManager { get; set; }
        protected internal ItemFilterManager ItemFilterManager { get; set; }
        protected internal SharedViewManager SharedViewManager { get; set; }
        protected internal ProjectDocumentManager ProjectDocumentManager { get; set; }
        protected internal HttpSessionManager HttpSessionManager { get; set; }
        protected internal ProjectGroupManager ProjectGroupManager { get; set; }
        protected internal PermissionSetManager PermissionSetManager { get; set; }
        protected internal Solvalix.Gemini.Commons.Permissions.PermissionsManager PermissionsManager { get; set; }
        protected internal OrganizationManager OrganizationManager { get; set; }
        // For breeze
        protected internal EnquiryQueueManager QueueManager { get; set; }
        protected internal MatchExpressionManager MatchExpressionManager { get; set; }
        protected internal TemplatedContentManager TemplatedContentManager { get; set; }
        protected internal EnquiryMailboxManager MailboxManager { get; set; }
        protected internal EnquirySmtpServerManager SmtpServerManager { get; set; }

        /// <summary>
        /// Starts as a context that holds only the Users repository, which is needed for the user
        /// lookup. Initialize then replaces it with the application context before any manager is
        /// created.
        /// </summary>
        protected internal GeminiContext GeminiContext { get; private set; }

        protected UserDto CurrentUser { get; private set; }

        protected bool IsAuthenticated { get; private set; }

        protected ProjectDto CurrentProject { get { return UserContext.Project; } }

        protected IssueDto CurrentIssue { get { return UserContext.Issue; } }

        protected bool HasCurrentProject { get { return UserContext.Project.Entity.IsExisting; } }

        protected bool HasCurrentIssue { get { return UserContext.Issue.Entity.IsExisting; } }

        protected NavigationCard CurrentCard { get; set; }

        /// <summary>
        /// True until the first request in this app domain has run Initialize. That first request
        /// forces the configured URL to be refreshed and registers the web node.
        /// </summary>
        static bool _startUp = true;

        /// <summary>
        /// A duplicate key here would make Dictionary.Add throw during type initialization. Some
        /// page types map to a differently named key, for example DueToday to Today and
        /// ProjectCentral to Projects.
        /// </summary>
        static BaseController()
        {
            PageNameResourceKeys = new Dictionary<ProjectTemplatePageType, string>();
            PageNameResourceKeys.Add(ProjectTemplatePageType.Activity, ResourceKeys.Activity);
            PageNameResourceKeys.Add(ProjectTemplatePageType.ClosedRecently, ResourceKeys.ClosedRecently);
            PageNameResourceKeys.Add(ProjectTemplatePageType.DueToday, ResourceKeys.Today);
            PageNameResourceKeys.Add(ProjectTemplatePageType.DueTomorrow, ResourceKeys.Tomorrow);
            PageNameResourceKeys.Add(ProjectTemplatePageType.OpenedRecently, ResourceKeys.OpenedRecently);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Overdue, ResourceKeys.Overdue);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Progress, ResourceKeys.Progress);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Burndown, ResourceKeys.Burndown);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Calendar, ResourceKeys.Calendar);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Changelog, ResourceKeys.Changelog);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Documents, ResourceKeys.Documents);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Items, ResourceKeys.Items);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Planner, ResourceKeys.Planner);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Reports, ResourceKeys.Reports);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Roadmap, ResourceKeys.Roadmap);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Tests, ResourceKeys.Tests);
            PageNameResourceKeys.Add(ProjectTemplatePageType.Timeline, ResourceKeys.Timeline);
            PageNameResourceKeys.Add(ProjectTemplatePageType.ProjectCentral, ResourceKeys.Projects);
        }

        public BaseController()
        {
        }

        /// <summary>
        /// Builds a controller that reuses another controller's request state. Every manager,
        /// context and MVC plumbing property is taken from the source, so both controllers act on
        /// the same objects.
        /// </summary>
        public BaseController(BaseController source)
        {
            Initialize(source);
        }

        protected void Initialize(BaseController source)
        {
            // These are plain reference assignments, so a change made through one controller, for
            // example to UserContext or ViewData, is seen by the other. A new manager property
            // must be added here as well, or controllers built this way will hold null for it.
            ActionInvoker = source.ActionInvoker;
            Binders = source.Binders;
            Cache = source.Cache;
            ControllerContext = source.ControllerContext;
            CurrentCard = source.CurrentCard;
            CurrentUser = source.CurrentUser;
            CustomFieldManager = source.CustomFieldManager;
            DeviceContext = source.DeviceContext;
            GeminiContext = source.GeminiContext;
            GridManager = source.GridManager;
            HttpSessionManager = source.HttpSessionManager;
            IsAuthenticated = source.IsAuthenticated;
            IssueManager = source.IssueManager;
            ItemFilterManager = source.ItemFilterManager;
            LogManager = source.LogManager;
            MailboxManager = source.MailboxManager;
            MatchExpressionManager = source.MatchExpressionManager;
            TemplatedContentManager = source.TemplatedContentManager;
            MetaManager = source.MetaManager;
            NavigationCardsManager = source.NavigationCardsManager;
            PermissionSetManager = source.PermissionSetManager;
            PermissionsManager = source.PermissionsManager;
            OrganizationManager = source.OrganizationManager;
            ProjectDocumentManager = source.ProjectDocumentManager;
            ProjectGroupManager = source.ProjectGroupManager;
            ProjectLabelManager = source.ProjectLabelManager;
            ProjectManager = source.ProjectManager;
            ProjectTemplateManager = source.ProjectTemplateManager;
            QueueManager = source.QueueManager;
            SharedViewManager = source.SharedViewManager;
            SmtpServerManager = source.SmtpServerManager;
            TempData = source.TempData;
            TempDataProvider = source.TempDataProvider;
            Url = source.Url;
            UserContext = source.UserContext;
            UserManager = source.UserManager;
            ValidateRequest = source.ValidateRequest;
            ValueProvider = source.ValueProvider;
            VersionManager = source.VersionManager;
            ViewData = source.ViewData;
            ViewEngineCollection = source.ViewEngineCollection;
        }

        protected override void Initialize(RequestContext requestContext)
        {
            // The base call must come first, because Request and User used below are only
            // available after it.
            base.Initialize(requestContext);

            CurrentCard = new NavigationCard();

            // Load essential managers
            GeminiContext = new GeminiContext();
            // Only Users is resolved at this point, because the user must be identified before
            // UserContext and the managers can be built.
            GeminiContext.Users = GeminiApp.Container.Resolve<IUsers>();
            Cache = GeminiApp.Cache();


          
            // Stays false unless a matching, existing, active, non-anonymous user is found below.
            IsAuthenticated = false;

            User user = null;
            
            // check auth 
            if (User != null)
            {
                
                if (User.Identity is FormsIdentity)
                {
                   


                    // The ticket's UserData is parsed only to get the user id. The full user
                    // record is then read from the cache, or from the store when there is no cache
                    // or the cache has no entry for that id.
                    string data = ((FormsIdentity)User.Identity).Ticket.UserData;
                    user = new User();
                    user.FromString(data);
                    int userId = user.Id;
                    if (Cache != null)
                    {
                        user = Cache.Users.Get(userId);
                    }

                    if (user == null || Cache == null)
                    {
                        user = GeminiContext.Users.Get(userId);
                    }
                }
                else if (User.Identity is System.Security.Principal.WindowsIdentity)
                {
                    // Windows authentication looks the user up by the identity name as given,
                    // which is usually the domain-qualified account name.
                    user = GeminiContext.Users.Get(User.Identity.Name);
                }
                else if (User.Identity.GetType() == typeof(System.Security.Claims.ClaimsIdentity) && User.Identity.IsAuthenticated && User.Identity.AuthenticationType == "Auth0")
                {
                    // This branch is reached only when the identity's runtime type is exactly
                    // ClaimsIdentity, the identity is authenticated and AuthenticationType is
                    // "Auth0". Because of the exact type test, identities derived from
                    // ClaimsIdentity are not matched.
                    var principal = System.Threading.Thread.CurrentPrincipal;
                    var claimsPrincipal = User.Identity as ClaimsIdentity;
                    string claimType;
                    string claimValue;
                    var email = "";
                    if (claimsPrincipal != null)
                    {
                        foreach (var claim in claimsPrincipal.Claims)
                        {
                            claimType = claim.Type;
                            claimValue = claim.Value;
                            if (claimType == "email") { email = claimValue; break; }
                        }
                    }
                    // The email is the value of the first claim of type "email". If there is no
                    // such claim, the lookup is made with an empty string.
                    user = GeminiContext.Users.GetByEmail(email,true);
                }
                else if (User.Identity.GetType() == typeof(System.Security.Claims.ClaimsIdentity) && User.Identity.IsAuthenticated)
                {
                    var principal = System.Threading.Thread.CurrentPrincipal;
                    var claimsPrincipal = User.Identity as ClaimsIdentity;
                    string claimType;
                    string claimValue;
                    var windowsUsername = "";
                    var windowsUserSid = "";
                    if (claimsPrincipal != null)
                    {
                        foreach (var claim in claimsPrincipal.Claims)
                        {
                            claimType = claim.Type;
                            claimValue = claim.Value;
                            // The account name and primary SID are taken from the claims. If a
                            // claim type appears more than once, the last value read is kept. A
                            // value that is missing stays an empty string.
                            if (claimType == ClaimTypes.WindowsAccountName)
                            {
                                windowsUsername = claimValue;
                            }
                            if (claimType == ClaimTypes.PrimarySid)
                            {
                                windowsUserSid = claimValue;
                            }
                        }
                    }
                    // This is the general case for ClaimsIdentity, such as federation sign-in, and
                    // the user is matched by both the account name and the SID.
                    user = GeminiContext.Users.GetByADFS(windowsUsername, windowsUserSid);
                }


            }
            if (user != null)
            {
                // The UserManager here gets no UserContext, because the context is built from the
                // result of this conversion.
                CurrentUser = new UserManager(Cache, null, GeminiContext).Convert(user);
                // An inactive or anonymous (id -1) user still becomes CurrentUser but is not
                // treated as authenticated. Because CurrentUser is then not null, the anonymous
                // fallback below is skipped for such a user.
                IsAuthenticated = (CurrentUser != null && CurrentUser.Entity.IsExisting && user.Id != -1 && CurrentUser.Entity.Active);
            }


            // Reached when no identity matched or the lookup found nothing. The anonymous user
            // with id -1 stands in, so CurrentUser is never null after this point.
            if (CurrentUser == null)
            {
                User user2 = GetAnonymousUser();
                CurrentUser = new UserManager(Cache, null, GeminiContext).Convert(user2);
            }

            // Users with no stored culture or language take the configured defaults, so the thread
            // culture set later always has a value.
            if (CurrentUser.Entity.Culture.IsEmpty())
            {
                CurrentUser.Entity.Culture = GeminiApp.Config.DefaultCulture;
            }

            if (CurrentUser.Entity.Language.IsEmpty())
            {
                CurrentUser.Entity.Language = GeminiApp.Config.DefaultCultureName;
            }

            // The assets URL is chosen in order: the configured CDN if it is set, then Config.Url
            // plus "assets" when OverrideUrl is on, otherwise the detected site URL for "assets"
            // with its trailing slash removed.
            var assetsUrl = GeminiApp.Config.CDN.HasValue() ? GeminiApp.Config.CDN : Config.OverrideUrl ? Config.Url + "assets" : HttpHelper.GetWebsiteUrl("assets").TrimEnd('/');

            UserContext = new UserContext
            {
                User = CurrentUser,
                ResourceManager = Solvalix.Gemini.Business.ResourceManager.Instance,
                Config = GeminiApp.Config,
                Url = Config.OverrideUrl ? Config.Url : HttpHelper.GetWebsiteUrl(),
                AssetsUrl = assetsUrl
            };

            // The user entity carries the site URL so that code holding only the entity can build
            // links.
            CurrentUser.Entity.Url = UserContext.Url;

            // Save to HTTPContext so we can get to the user from the entity itself (core)
            System.Web.HttpContext.Current.Items[typeof(UserContext).AssemblyQualifiedName] = UserContext;

            UserContext.IsAuthenticated = IsAuthenticated;

            // Check URL 
            UserContext.IsInConfiguration = IsAuthenticated && CurrentUser.IsGlobalAdmin && Request.Path.ToLower().Contains("/configure/");

            GeminiContext = GeminiApp.GeminiContext();

            if (UserContext.Config.Url.IsEmpty() || (_startUp && !UserContext.Url.Contains("localhost", StringComparison.InvariantCultureIgnoreCase)) || (UserContext.Config.Url.Contains("localhost", StringComparison.InvariantCultureIgnoreCase) && string.Compare(UserContext.Url, UserContext.Config.Url, StringComparison.InvariantCultureIgnoreCase) != 0))
            {
                // The new URL is both saved through IConfiguration and copied into the in-memory
                // config, so the current process sees it at once.
                ConfigurationItem ci = new ConfigurationItem() { SettingId = GeminiConfigurationOption.Url.ToString(), SettingValue = UserContext.Url };

                GeminiApp.Container.Resolve<IConfiguration>().Update(ci); // last one wins.. (could cause side effects if using multi nodes!)
                GeminiApp.Config.Url = UserContext.Url;
            }

            //bind to web node
            if (_startUp)
            {
                // The flag is cleared before the node is registered, so a failing Create is logged
                // once and not retried on later requests.
                _startUp = false;

                try
                {
                    GeminiApp.GetWebNode().Create(GeminiApp.GUID);
                }
                catch (Exception ex)
                {
                    LogException(ex);
                }
            }

            // Every manager is built with the same cache, UserContext and GeminiContext, so
            // permissions, the current project and the current issue set on UserContext later are
            // seen by all of them.
            IssueManager = new IssueManager(Cache, UserContext, GeminiContext);
            UserManager = new UserManager(Cache, UserContext, GeminiContext);
            LogManager = new LogManager(Cache, UserContext, GeminiContext);
            ProjectManager = new ProjectManager(Cache, UserContext, GeminiContext);
            VersionManager = new VersionManager(Cache, UserContext, GeminiContext);
            MetaManager = new MetaManager(Cache, UserContext, GeminiContext);
            CustomFieldManager = new CustomFieldManager(Cache, UserContext, GeminiContext);
            GridManager = new GridManager(Cache, UserContext, GeminiContext);
            PermissionSetManager = new PermissionSetManager(Cache, UserContext, GeminiContext);
            ProjectTemplateManager = new ProjectTemplateManager(Cache, UserContext, GeminiContext);
            NavigationCardsManager = new NavigationCardsManager(Cache, UserContext, GeminiContext);
            ItemFilterManager = new ItemFilterManager(Cache, UserContext, GeminiContext);
            SharedViewManager = new SharedViewManager(Cache, UserContext, GeminiContext);
            ProjectDocumentManager = new ProjectDocumentManager(Cache, UserContext, GeminiContext);
            HttpSessionManager = new HttpSessionManager();
            ProjectLabelManager = new ProjectLabelManager(Cache, UserContext, GeminiContext);
            ProjectGroupManager = new ProjectGroupManager(Cache, UserContext, GeminiContext);
            OrganizationManager = new OrganizationManager(Cache, UserContext, GeminiContext);
            // This must run after MetaManager, PermissionSetManager and OrganizationManager exist,
            // because it is built from their full lists of types, permission sets and
            // organizations together with the current user.
            PermissionsManager = new PermissionsManager(CurrentUser, MetaManager.TypeGetAll(), PermissionSetManager.GetAll(), OrganizationManager.GetAll(), Config.HelpDeskModeGroup, UserContext.IsInConfiguration);

            UserContext.PermissionsManager = PermissionsManager;
            if (IsAuthenticated)
            {
                // Locked users, and forms users whose password change is due, lose their forms
                // ticket. Later requests then carry no ticket and resolve to the anonymous user,
                // while this request keeps its current authentication state.
                if (CurrentUser.Entity.Locked || (!GeminiApp.Config.IsWindowsAuthentication && GeminiApp.Config.ForceNewPasswordInDays > 0 && UserManager.ForcePasswordChange(CurrentUser)))
                {
                    FormsAuthentication.SignOut();
                }
            }

            // A federated sign-in with no matching user record sets a session flag named
            // SkipADFSAuth, which other code reads under that key.
            if (User.Identity.AuthenticationType == "Federation" && User.Identity.IsAuthenticated && GeminiWSFederationAuthenticationModule.WSFederationActive() && user == null)
            {
                HttpSessionManager.Set<bool>(true, SessionKey.SkipADFSAuth);
            }

            QueueManager = new EnquiryQueueManager(Cache, UserContext, GeminiContext);
            MatchExpressionManager = new MatchExpressionManager(Cache, UserContext, GeminiContext);
            TemplatedContentManager = new TemplatedContentManager(Cache, UserContext, GeminiContext);
            MailboxManager = new EnquiryMailboxManager(Cache, UserContext, GeminiContext);
            SmtpServerManager = new EnquirySmtpServerManager(Cache, UserContext, GeminiContext);

            // Both cultures follow the user, so formatting and resource lookups in the action use
            // the user's culture.
            Thread.CurrentThread.CurrentCulture = UserContext.User.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = UserContext.User.CultureInfo;

            // Load project and issue
            string container = requestContext.RouteData.Values["container"] as string;

            if (container == null) container = string.Empty;

            // Project
            int id = (requestContext.RouteData.Values["id"] as string).ToInt();

            // A project is loaded only when the container is "project" and the route id is
            // nonzero. Workspace ids share the same route value but identify cards, not projects.
            if (id != 0 && IsContainerProject(container))
            {
                UserContext.Project = ProjectManager.Get(id);
            }
            else
            {
                // When no project is named, the all-projects project is used as the current
                // project.
                UserContext.Project = ProjectManager.GetAllProjectsProject();
            }

            // Issue
            int issueId = (requestContext.RouteData.Values["issueid"] as string).ToInt();

            if (issueId == 0)
            {
                // Request["issueid"] reads the query string, form, cookies and server variables in
                // turn. An issue id can therefore come from a plain parameter as well as the
                // route.
                issueId = Request["issueid"].ToInt();
            }

            if (issueId != 0)
            {
                // The "asof" value is passed on only when temporal support is enabled; otherwise
                // the issue is loaded with null in its place.
                string asOf = Config.TemporarlSupported ? Request["asof"] : null;

                UserContext.Issue = IssueManager.Get(issueId, false, asOf);

                // The issue's project takes priority over the route project. For example, a route
                // for project 5 with issueid 42, where issue 42 belongs to project 7, makes
                // project 7 current.
                if (UserContext.Issue != null && UserContext.Issue.Entity.ProjectId != UserContext.Project.Entity.Id)
                {
                    UserContext.Project = ProjectManager.Get(UserContext.Issue.Entity.ProjectId);
                }
            }

            // A failed project lookup falls back to the all-projects project, so CurrentProject is
            // not null after this point.
            if (UserContext.Project == null || UserContext.Project.Entity == null)
            {
                UserContext.Project = ProjectManager.GetAllProjectsProject();
            }

            if (UserContext.Issue == null || UserContext.Issue.Entity == null)
            {
                // When no issue was loaded, an empty issue placeholder is used instead, so the
                // permission helpers and CurrentIssue always have an object to read.
                UserContext.Issue = new IssueDto(new Issue(), new Project());
            }


            // Load the cards for the user once they are known            
            
            if (CurrentUser != null && CurrentUser.Entity.Id != -1)
            {
                CurrentUser.NavigationCards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);
            }
            else
            { 
                // Device detection and the current card are resolved last, because SetCurrentCard
                // needs CurrentUser's cards and the final CurrentProject.
                CurrentUser.NavigationCards = NavigationCardsManager.GetSystemCardsForAnonymousUser();
            }          

            // Check the masterpage if mobile

            DetectDevice();

            // Load the card we're supposedly on
            SetCurrentCard(container, id);
        }

        /// <summary>
        /// Resolves the card for this request and stores it on UserContext. A nonzero workspace id
        /// loads that card. Otherwise the configured default workspace is used for users who have
        /// none of their own, and failing that a blank card is built for the current project.
        /// </summary>
        private void SetCurrentCard(string container, int containerId)
        {
            bool isWorkspaceContainer = IsContainerWorkspace(container);

            // if we have a container id 
            if (containerId != 0)
            {
                //if this is a workspace then load the custome workspace card
                if (isWorkspaceContainer)
                {
                    // The loaded card is wrapped in a new NavigationCard built from it, and only
                    // when the lookup returned a card. A null result falls through to the default
                    // handling below.
                    CurrentCard = NavigationCardsManager.Get(containerId);
                    if (CurrentCard != null)
                    {
                        CurrentCard = new NavigationCard(CurrentCard);
                    }
                }
            }

            // if we haven't got the current card after the above code or we don't have a container Id then get the default workspace
            if (CurrentCard == null || containerId == 0 || isWorkspaceContainer == false)
            {
                // The default workspace applies only when one is configured and the user owns no
                // workspaces. A user with their own workspaces gets the blank card instead.
                if (GeminiApp.Config.DefaultWorkspaceId != null && NavigationCardsManager.HasOwnWorkspaces(CurrentUser.Entity.Id) == false)
                {
                    CurrentCard = NavigationCardsManager.GetDefaultWorkspace();
                }
                else
                {
                    CurrentCard = new NavigationCard();
                    CurrentCard.Id = 0;
                    CurrentCard.UserId = CurrentUser.Entity.Id;
                    // A blank card carries the current project id, or null when the current
                    // project's id is 0. For example, with project 7 current the card has
                    // ProjectId 7 and Id 0, so GetContainerUrl builds a project URL.
                    CurrentCard.ProjectId = CurrentProject.Entity.Id != 0 ? CurrentProject.Entity.Id : (int?)null;
                    CurrentCard.IssueId = null;
                }
            }
            else
            {
                // Only a workspace card resolved from the route is remembered in session as the
                // last navigation card.
                HttpSessionManager.Set<int>(CurrentCard.Id, SessionKey.LastAppNavCard);
            }

            UserContext.Card = CurrentCard;
         }

        /// <summary>
        /// Disposing the cache here also affects any controller built from this one, since they
        /// share the instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Cache != null)
                Cache.Dispose();
        }

        /// <summary>
        /// Makes the protected Initialize(RequestContext) callable from outside, so the whole
        /// per-request setup can be run on demand.
        /// </summary>
        public void InitializeForced(RequestContext requestContext)
        {
            Initialize(requestContext);
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Parameters are logged one per line by GetActionParameterString, and the user is
            // logged as an id or as "Anonymous".
            Logger.Log.DebugFormat("Start Controller: {0}, User: {4}, Action: {1}, QueryString: {3}, Parameters: {2}", filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, filterContext.ActionDescriptor.ActionName, GetActionParameterString(filterContext.ActionParameters), filterContext.HttpContext.Request.QueryString, GetActionUser());

            // A rejected request returns 400 before the ViewBag is filled and before the base
            // handler and action run.
            if (IsCSRF())
            {
                filterContext.Result = new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                return;
            }

            // ViewBags
            ViewBag.Context = UserContext;
            ViewBag.DeviceContext = DeviceContext;
            ViewBag.Theme = "default";

            // FirstLogin is a one-shot flag. It is cleared the first time it is read, so
            // ViewBag.FirstLogin is set for a single action only.
            if (HttpSessionManager.Get<bool>(SessionKey.FirstLogin, false))
            {
                HttpSessionManager.Set<bool>(false, SessionKey.FirstLogin);
                ViewBag.FirstLogin = true;
            }

            base.OnActionExecuting(filterContext);
        }

        /// <summary>
        /// Ends each action's unit of work. If the action threw, the transaction is rolled back,
        /// the session is closed and the error is logged without notification; otherwise any active
        /// transaction is committed.
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.Exception != null)
            {
                RollbackTransaction();

                // A failure to close the session is ignored, so the original exception is still
                // logged.
                try { new SessionManager().CloseSession(); }
                catch { }

                LogException(filterContext.Exception, false);
            }
            else
            {
                CommitTransaction();
            }

            Logger.Log.DebugFormat("End Controller: {0}, User: {3}, Action: {1}, QueryString: {2}", filterContext.ActionDescriptor.ControllerDescriptor.ControllerName, filterContext.ActionDescriptor.ActionName, filterContext.HttpContext.Request.QueryString, GetActionUser());
        }

        /// <summary>
        /// Resolves a localized resource for the current user's context. It uses the same template
        /// lookup as GetResourceTemplate, but is public.
        /// </summary>
        public string GetResource(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResourceTemplate(UserContext, id, options);
        }

        protected string GetResourceTemplate(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResourceTemplate(UserContext, id, options);
        }

        public string GetStandardResource(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetStandardResource(UserContext, id, options);
        }

        /// <summary>
        /// Converts a time to the current user's time zone; both conversion helpers depend on
        /// UserContext having been built.
        /// </summary>
        public DateTime ToLocal(DateTime from)
        {
            return from.ToLocal(UserContext.User.TimeZone);
        }

        public string ToLocalLongDateTime(DateTime from)
        {
            return from.ToLocal(UserContext.User.TimeZone).ToLongDateTime();
        }

        protected void LogException(Exception ex)
        {
            LogException(ex, true);
        }

        /// <summary>
        /// The overload without a flag sends a notification. The failure path in OnActionExecuted
        /// and RollbackTransaction pass false.
        /// </summary>
        protected void LogException(Exception ex, bool sendNotification)
        {
            GeminiApp.LogException(ex, sendNotification);
        }

        public static void LogException(string message, string error, bool notifyAdmin = true)
        {
            GeminiApp.LogException(message, error, notifyAdmin);
        }

        /// <summary>
        /// Each parameter is written on its own line, prefixed by a newline and five tabs. For
        /// example, id=5 and name=x give a newline, five tabs and "id: 5", then the same again with
        /// "name: x".
        /// </summary>
        private string GetActionParameterString(IDictionary<string, object> parameters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in parameters.Keys)
            {
                sb.AppendFormat("{2}\t\t\t\t\t{0}: {1}", key, parameters[key], Environment.NewLine);
            }
            return sb.ToString();
        }

        private string GetActionUser()
        {
            // The anonymous user has a UserContext.User, so it is logged as "-1". "Anonymous"
            // appears only when UserContext.User is null.
            if (UserContext.User != null) return UserContext.User.Entity.Id.ToString();
            return "Anonymous";
        }

        /// <summary>
        /// A card whose options contain the Planner key gets a new PlannerManager; every other card
        /// uses the shared IssueManager.
        /// </summary>
        protected BaseManager GetManagerForCard(NavigationCard card)
        {
            if (card.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()))
            {
                return new PlannerManager(Cache, UserContext, GeminiContext);
            }

            return IssueManager;
        }

        /// <summary>
        /// Planner views get a new PlannerManager and Documents gets ProjectDocumentManager. Tests,
        /// Reports, Activity and any page type not listed keep the IssueManager default.
        /// </summary>
        protected BaseManager GetManagerForView(ProjectTemplatePageType view)
        {
            BaseManager manager = IssueManager;

            switch (view)
            {
                case ProjectTemplatePageType.Planner:
                    {
                        manager = new PlannerManager(Cache, UserContext, GeminiContext);
                    }
                    break;

                case ProjectTemplatePageType.Progress:
                case ProjectTemplatePageType.Items:
                case ProjectTemplatePageType.Roadmap:
                case ProjectTemplatePageType.Changelog:
                case ProjectTemplatePageType.Calendar:
                    {
                        manager = IssueManager;
                    }
                    break;
                case ProjectTemplatePageType.Documents:
                    {
                        manager = ProjectDocumentManager;
                    }
                    break;
                case ProjectTemplatePageType.Tests:
                    {
                    }
                    break;

                case ProjectTemplatePageType.Reports:
                    {
                        // no entity
                    }
                    break;

                case ProjectTemplatePageType.Activity:
                    {
                        // no entity
                    }
                    break;
            }

            return manager;
        }

        public bool HasQueryStringKey(string key)
        {
            for (int i = 0; i < Request.QueryString.Count; i++)
            {
                if (Request.QueryString[i].Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when any query-string key matches the given name, ignoring case. Keyless
        /// parameters appear as null keys and are skipped.
        /// </summary>
        public bool HasQueryStringKeyWithValue(string key)
        {
            foreach (var urlKey in Request.QueryString.AllKeys)
            {
                if (urlKey != null && urlKey.Equals(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Values come back in the order of the query-string keys. With "?f1=a&amp;f2=b&amp;g=c"
        /// and prefix "f", the result is ["a", "b"].
        /// </summary>
        public List<string> GetQueryStringArray(string keyStartsWith)
        {
            // Key matching is case-sensitive and by prefix. Null keys are skipped.
            List<string> keys = new List<string>(Request.QueryString.AllKeys).FindAll(k => k != null && k.StartsWith(keyStartsWith));

            List<string> data = new List<string>(keys.Count);

            keys.ForEach(k =>
            {
                // Request[k] reads the query string, form, cookies and server variables in turn
                // for the key that matched.
                data.Add(Request[k]);
            });

            return data;
        }

        /// <summary>
        /// Like GetQueryStringArray, but for posted form fields: it matches by case-sensitive
        /// prefix and reads the values from Request.Form only.
        /// </summary>
        public List<string> GetFormStringArray(string keyStartsWith)
        {
            List<string> keys = new List<string>(Request.Form.AllKeys).FindAll(k => k.StartsWith(keyStartsWith));

            List<string> data = new List<string>(keys.Count);

            keys.ForEach(k =>
            {
                data.Add(Request.Form[k]);
            });

            return data;
        }

        /// <summary>
        /// Loads the stored anonymous user with id -1. If it is missing or new, a placeholder with
        /// id -1 and a fixed display name is returned, so callers always get a user object.
        /// </summary>
        protected User GetAnonymousUser()
        {
            User user = GeminiContext.Users.Get(-1); // try to load anonymous user

            if (user == null || user.IsNew)
            {
                if (user == null) user = new User();
                user.Id = -1;
                user.Firstname = "* Anonymous *";
            }
            return user;
        }

        /// <summary>
        /// Serializes the response inside a MiniProfiler step named "To Json", so serialization
        /// time shows in the profile.
        /// </summary>
        protected ContentResult Json(JsonResponse result)
        {
            ContentResult jsonResult = null;
            using (MiniProfilerHelper.Current.Step("To Json"))
            {
                jsonResult = Content(result.ToJson(), "text/json");
            }
            return jsonResult;
        }

        protected ContentResult JsonSuccess()
        {
            // Every JSON helper returns content type text/json with a Success flag, a Message and
            // a Result object.
            return Content(new JsonResponse
            {
                Success = true,
                Message = "OK",
                Result = new { }
            }.ToJson(), "text/json");
        }

        protected ContentResult JsonSuccess(object data, string message = "")
        {
            // The payload is wrapped in an anonymous object, so the client receives it under a
            // "data" property of Result.
            return Content(new JsonResponse()
            {
                Success = true,
                Message = message,
                Result = new { data }
            }.ToJson(), "text/json");
        }

        protected ContentResult JsonNoPermissions()
        {
            // The transaction is rolled back before the response is built, so nothing written
            // during the action is committed by OnActionExecuted.
            RollbackTransaction();

            return Content(new JsonResponse()
            {
                Success = false,
                Message = "No Permissions",
                Result = new { data = "" }
            }.ToJson(), "text/json");
        }

        protected ContentResult JsonError(string error)
        {
            RollbackTransaction();

            return Content(new JsonResponse()
            {
                Success = false,
                Message = error,
                Result = new { data = "" }
            }.ToJson(), "text/json");
        }

        /// <summary>
        /// The exception is always logged with notification. Global admins see its message; other
        /// users get the localized "Oops" text.
        /// </summary>
        protected ContentResult JsonError(Exception ex)
        {
            RollbackTransaction();

            LogException(ex);

            if (!CurrentUser.IsGlobalAdmin) return JsonError(GetResource("Oops", Resourcing.MessageOrError));

            return JsonError(ex.Message);
        }

        protected ContentResult JsonError()
        {
            RollbackTransaction();

            return JsonError(GetResource("Oops", Resourcing.MessageOrError));
        }
        /// <summary>
        /// Each permission helper checks against the project and issue that Initialize loaded from
        /// the route, so its answer depends on the request URL.
        /// </summary>
        public int GetOrder(ItemAction action, ItemAttributeVisibility attribute)
        {
            return PermissionsManager.GetOrder(action, attribute, UserContext.Issue);
        }

        public int GetOrder(ItemAction action, string id)
        {
            return PermissionsManager.GetOrder(action, id, UserContext.Issue);
        }

        public bool CanSeeProjectArea(AreaVisibility area)
        {
            return PermissionsManager.CanSeeArea(area, UserContext.Project);
        }

        public bool CanSeeItemCustom(ItemAction action, string id)
        {
            // Item-level checks use the issue's own project, which can differ from CurrentProject
            // when no issue is loaded and the placeholder is used.
            return PermissionsManager.CanSeeCustom(action, id, UserContext.Issue.Project, UserContext.Issue);
        }

        public bool CanSeeProjectItemAttribute(ItemAttributeVisibility attribute)
        {
            return PermissionsManager.CanSeeAttribute(attribute, UserContext.Project.Entity);
        }

        public bool CanSeeItemAttribute(ItemAction action, ItemAttributeVisibility attribute)
        {
            return PermissionsManager.CanSeeAttribute(action, attribute, UserContext.Issue.Project, UserContext.Issue);
        }

        public bool CanSeeItem()
        {
            return PermissionsManager.CanSeeItem(UserContext.Issue.Project, UserContext.Issue);
        }

        public bool CanEditItem()
        {
            return PermissionsManager.CanEditItem(UserContext.Issue);
        }

        public bool CanDeleteItem()
        {
            return PermissionsManager.CanDeleteItem(UserContext.Issue);
        }

        public bool CanDoItemAction(UserAction action, ItemAttributeVisibility attribute, int commentId = 0)
        {
            return PermissionsManager.CanDoAction(action, attribute, UserContext.Issue.Project, UserContext.Issue, commentId);
        }

        /// <summary>
        /// Anonymous users are sent to login with a return URL made of the encoded path followed by
        /// the encoded query.
        /// </summary>
        public virtual ActionResult GoAway(string errorCode = null)
        {          
            if (CurrentUser.Entity.Id == -1)
            {
                return Redirect("~/account/login?returnurl=" + HttpUtility.UrlEncode(Request.Url.AbsolutePath) + HttpUtility.UrlEncode(Request.Url.Query));
            }

            // The error code is stored in session under the ErrorCode key before the redirect.
            if (errorCode.HasValue())
            {
                HttpSessionManager.Set<string>(errorCode, SessionKey.ErrorCode);
            }

            // Users with an existing current card go to that workspace's dashboard; all others go
            // to the general dashboard.
            if (CurrentCard != null && CurrentCard.IsExisting)
            {
                return Redirect(string.Format("~/workspace/{0}/dashboard", CurrentCard.Id));
            }
            else
            {
                return Redirect("~/dashboard");
            }
        }

        /// <summary>
        /// Classifies the device by substring tests on the lower-cased user agent. Desktop is the
        /// default. A "mobile" user agent counts as mobile, and any iPad counts as a tablet whether
        /// or not it says "mobile".
        /// </summary>
        private void DetectDevice()
        {
            DeviceContext = new DeviceContext();

            DeviceContext.IsDesktop = true;

            // With no user agent, the device stays desktop and no OS or family is set.
            if (Request.UserAgent == null)
                return;

            var userAgent = Request.UserAgent.ToLowerInvariant();

            if (userAgent.Contains("mobile"))
            {
                DeviceContext.IsDesktop = false;
                DeviceContext.IsMobile = true;
            }

            // Later tests overwrite earlier ones. For example, an agent containing both "iphone"
            // and "android" ends with OperatingSystem Android.
            if (userAgent.Contains("ipad"))
                DeviceContext.OperatingSystem = DeviceOS.iOS;

            if (userAgent.Contains("iphone"))
                DeviceContext.OperatingSystem = DeviceOS.iOS;

            if (userAgent.Contains("android"))
                DeviceContext.OperatingSystem = DeviceOS.Android;

            if (userAgent.Contains("ipad"))
                DeviceContext.Family = DeviceFamily.iPad;

            if (userAgent.Contains("iphone"))
                DeviceContext.Family = DeviceFamily.iPhone;

            if (DeviceContext.Family == DeviceFamily.iPad)
                DeviceContext.IsTablet = true;
        }

        public void LogProjectAudit(AreaVisibility area, UserAction action)
        {
            LogProjectAudit(area, action, string.Empty);
        }

        /// <summary>
        /// Writes nothing for unauthenticated requests, a missing UserContext or user, or when no
        /// project id can be found.
        /// </summary>
        public void LogProjectAudit(AreaVisibility area, UserAction action, string touched)
        {
            if (IsAuthenticated == false)
                return;

            if (UserContext == null)
                return;

            if (UserContext.User == null)
                return;

            int projectId = 0;

            // The issue's project id is preferred, and the current project is used when that id is
            // 0.
            if (UserContext.Issue != null)
                projectId = UserContext.Issue.Entity.ProjectId;

            if (projectId == 0 && UserContext.Project != null)
                projectId = UserContext.Project.Entity.Id;

            if (projectId == 0)
                return;

            ProjectAudit pat = new ProjectAudit();

            pat.UserId = UserContext.User.Entity.Id;
            pat.ProjectId = projectId;
            pat.Area = area;
            pat.Action = action;
            pat.Touched = string.Empty;
            pat.Fullname = UserContext.User.Fullname;
            pat.Touched = touched;

            GeminiContext.ProjectAudits.Create(pat);
        }

        /// <summary>
        /// Renders a view to string
        /// </summary>
        /// <param name="controller">The current controller</param>
        /// <param name="viewName">The name of the view</param>
        /// <param name="model">Model object for the view</param>
        /// <returns></returns>
        public static string RenderPartialViewToString(BaseController controller, string viewName, object model = null)
        {
            // This sets the model on the controller's own ViewData, which is then shared with the
            // rendered view and stays set on the controller afterwards.
            controller.ViewData.Model = model;

            using (var sw = new System.IO.StringWriter())
            {
                // The partial view is found using the controller's context, so names resolve the
                // same way as for that controller's views.
                var ViewResult = ViewEngines.Engines.FindPartialView(controller.ControllerContext, viewName);

                var ViewContext = new ViewContext(controller.ControllerContext, ViewResult.View, controller.ViewData, controller.TempData, sw);

                ViewResult.View.Render(ViewContext, sw);

                // The rendered HTML is read back from the writer's buffer after Render returns.
                string html = sw.GetStringBuilder().ToString();

                return html;
            }
        }

        /// <summary>
        /// Renders a view of this controller to string
        /// </summary>
        public string RenderPartialViewToString(string viewName, object model = null)
        {
            return RenderPartialViewToString(this, viewName, model);
        }

        /// <summary>
        /// Adds the given partial URL to the site URL, as the STS stores the full path
        /// </summary>
        /// <param name="partialUrl">the URL beyond the app hostname</param>
        /// <returns>Resultant URL</returns>
        protected string WithSiteUrl(string partialUrl)
        {
            return string.Format("{0}{1}", UserContext.Url, partialUrl);
        }

        protected ITransaction BeginTransaction()
        {
            // SessionManager is created each time and returns the current request's session, so
            // Begin, Commit and Rollback all act on the same NHibernate session.
            SessionManager sessionManager = new SessionManager();

            NHibernate.ISession session = sessionManager.GetSession();
            // An active transaction is reused and no nested one is started. The active transaction
            // is returned either way.
            if (session.Transaction == null || !session.Transaction.IsActive)
            {
                session.BeginTransaction();
            }

            return session.Transaction;
        }

        protected void CommitTransaction()
        {
            SessionManager sessionManager = new SessionManager();

            NHibernate.ISession session = sessionManager.GetSession();
            // Commits only an active transaction, so calling this with none open, or after a
            // rollback, does nothing.
            if (session.Transaction != null && session.Transaction.IsActive)
            {
                session.Transaction.Commit();
            }
        }

        protected void RollbackTransaction()
        {
            try
            {
                SessionManager sessionManager = new SessionManager();

                NHibernate.ISession session = sessionManager.GetSession();
                if (session.Transaction != null && session.Transaction.IsActive)
                {
                    // RollbackSafe is used for the rollback, and the session is then closed. Any
                    // error along the way is logged without notification and not thrown.
                    session.Transaction.RollbackSafe();
                }

                try { new SessionManager().CloseSession(); }
                catch { }
            }
            catch (Exception e)
            {
                LogException(e, false);
            }
        }

        public ActionResult ExportToExcel(IssuesGridFilter filter, ProjectTemplatePageType templatePage, string option = "xls")
        {
            string contentType, fileExtension;

            // The workbook is built from the current project, the current card and the given
            // filter, then turned into bytes. The content type and extension come from the helper,
            // and the file name is the localized "Items" text.
            byte[] fileContent = ExcelHelper.ExportExcelFile(ExcelHelper.ExportToExcel(this, CurrentProject.Entity.Id, CurrentCard, filter, templatePage, option), option, out contentType, out fileExtension);

            return File(fileContent, contentType, GetResource(ResourceKeys.Items) + '.' + fileExtension);
        }

        public ActionResult ExportToExcelXlsx(IssuesGridFilter filter, ProjectTemplatePageType templatePage, string template, string fileExtension = "xlsx")
        {
            string contentType;

            // The extension is passed by reference to the builder and then overwritten by the
            // output of ExportExcelFile. The name in the download is the one returned last, after
            // the template name.
            byte[] fileContent = ExcelHelper.ExportExcelFile(ExcelHelper.ExportToExcelXlsx(this, CurrentProject.Entity.Id, CurrentCard, filter, templatePage, template, ref fileExtension), fileExtension, out contentType, out fileExtension);

            return File(fileContent, contentType, template + '.' + fileExtension);
        }

        protected string GetContainerUrl()
        {
            // A card id of 0 marks the blank card made in SetCurrentCard, so URLs fall back to the
            // project form, for example "project/7/".
            if (CurrentCard.Id != 0)
            {
                return UserContext.Url + "workspace/" + CurrentCard.UrlId + '/';
            }
            else
            {
                return UserContext.Url + "project/" + CurrentProject.Entity.Id + '/';
            }
        }
        protected static bool IsContainerProject(string container)
        {
            // The match ignores case. A null container compares as different, so null gives false.
            return (string.Compare(container, "project", StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        protected static bool IsContainerWorkspace(string container)
        {
            return (string.Compare(container, "workspace", StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// The filter is taken from session for the current card, then from the card itself, then a
        /// new empty filter. With transform set, it is passed through
        /// ItemFilterManager.TransformFilter before it is returned.
        /// </summary>
        protected IssuesFilter GetFilter(bool transform = false)
        {
            //Get the filter details from session if it exists 
            IssuesFilter filter = HttpSessionManager.GetFilter(CurrentCard.Id); 

            if (filter == null)
            {
                filter = CurrentCard.Filter;
            }

            if (filter == null)
            {
                filter = new IssuesFilter();
            }

            if (!transform)
            {
                return filter;
            }

            return ItemFilterManager.TransformFilter(filter);
        }

        protected List<int> GetFilteredProjects()
        {
            // Project ids come from the transformed filter, so they reflect what TransformFilter
            // resolves.
            return GetFilter(true).ProjectsIn;
        }

        /// <summary>
        /// Returns true if bulk operations are allowed in at least one of the projects. An empty
        /// list gives false.
        /// </summary>
        protected bool CanPerformBulkOperations(List<int> projectIds)
        {
            List<ProjectDto> projectDtos = ProjectManager.Get(projectIds);

            foreach (var project in projectDtos)
            {

                if (PermissionsManager.CanPerformBulkOperations(project.Entity))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Help desk users never see settings. Others need the owner, manager or custom-edit role
        /// in at least one of the given projects.
        /// </summary>
        protected bool CanSeeSettings(List<ProjectDto> projects)
        {
            if (PermissionsManager.IsHelpdeskUser())
                return false;

            foreach (var proj in projects)
            {
                if (PermissionsManager.IsInRole(proj.Entity, Roles.OwnerRole) || PermissionsManager.IsInRole(proj.Entity, Roles.ManagerRole) || PermissionsManager.IsInRole(proj.Entity, Roles.CustomEdit))
                    return true;
            }

            return false;
        }

        protected bool IsSessionFilter()
        {

            // A bare "?session" arrives as a null key with value "session". "?session=1" has key
            // "session" with value "1". Both return true, and more than one value for the key
            // returns false.
            if (Request.QueryString.AllKeys.Length > 0)
            {
                var values = Request.QueryString.GetValues(null);
                if (values == null)
                    values = Request.QueryString.GetValues("session");

                if (values != null && values.Length == 1)
                    return string.Compare("session", values[0], StringComparison.InvariantCultureIgnoreCase) == 0 || values[0] == "1";
            }

            return false;
        }

        public void SetCurrentProjectFromFilter(IssuesFilter transformedFilter)
        {
            // Only a new card, one that is not a saved workspace, takes its project from the
            // filter: the first project id, when it is nonzero.
            if (CurrentCard.IsNew)
            {
                var projects = transformedFilter.ProjectsIn;
                if (projects.Count > 0 && projects[0] != 0)
                {
                    UserContext.Project = ProjectManager.Get(projects[0]);
                }
            }
        }

        /// <summary>
        /// To block CSRF attacks, test referrer fields and return true is we detect a spoof (we return false for GET requests as well
        /// </summary>
        /// <returns></returns>
        private bool IsCSRF()
        {
            // CSRF checking can be turned off in config. Requests with method GET, HEAD or OPTIONS
            // are not checked.
            if (!Config.CSRF) return false;

            if (Request.RequestType != null)
            {
                switch (Request.RequestType.ToUpper())
                {
                    case "GET":
                    case "HEAD":
                    case "OPTIONS":
                        return false;
                }
            }

            Uri referrer = Request.UrlReferrer; //referrer is 'api/docs/' when api is calling

            string origin = Request.Headers["Origin"]; //origin is 'null' when api is calling

            // A write request with neither a Referer nor an Origin header is treated as forged.
            if (referrer == null && origin == null)
            {
                return true;
            }

            if (origin != null)
            {
                Uri siteUri;
                if (!Uri.TryCreate(UserContext.Url, UriKind.Absolute, out siteUri) || string.Compare(origin, siteUri.GetLeftPart(UriPartial.Authority), StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    return true;
                }
            }

            if (referrer != null)
            {
                // The referrer must begin with the full site URL, path included, ignoring case. A
                // page elsewhere on the same host outside /app/ fails this test.
                if (!referrer.ToString().StartsWith(UserContext.Url, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }


            return false;
        }
    }
}
