/*
 * Fills the shared layout data of MVC page models after each action, and builds those models with
 * breadcrumb headers and permission flags. Actions call GetModel to create a BaseModel subclass,
 * then return it in a view. OnActionExecuted later finds that model in the ViewResultBase and adds
 * the menu, the project lists, the page title and the navigation card. ScrapeProjectCard relies on
 * the HeaderText that GetModel filled, and it changes the shared CurrentCard before handing it to
 * the model.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Api;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Unity;

namespace Solvalix.Gemini.Infrastructure
{
    [ValidateInput(false)]
    public class BaseViewController : BaseController
    {
        public BaseViewController ()
            : base ()
        {
             

        }
         
        protected override void Initialize (RequestContext requestContext)
        {
            base.Initialize (requestContext);
        }

        protected override void OnActionExecuted (ActionExecutedContext filterContext)
        {
            // The page type comes from a GeminiPageType attribute found on the action or
            // inherited. If there is no such attribute, or more than one, the default
            // WorkspaceHelp stays, and ScrapeProjectCard treats that value as "do not create a
            // card".
            var attribute = filterContext.ActionDescriptor.GetCustomAttributes(typeof(GeminiPageType),true);
            ProjectTemplatePageType pageType = ProjectTemplatePageType.WorkspaceHelp;

            if (attribute.Length == 1)
                pageType = ((GeminiPageType)attribute[0]).PageType;

            

            var viewResult = filterContext.Result as ViewResultBase;


            if (viewResult != null && viewResult.ViewData != null && viewResult.ViewData.Model != null)
            {
                //now check if this is a BaseModel view, then we need to assign additonal properties
                BaseModel model = viewResult.ViewData.Model as BaseModel;

                if (model != null)
                {
                    model.ProjectMenu.AddRange(MenuHelper.GetWorkspaceMenu(this, UserContext));
                    
                    model.PageType = pageType;
                

                    model.AllProjects = ProjectManager.GetActive();
                    // AllProjects keeps the order from GetActive, while Projects is a separate
                    // list that is sorted by project code.
                    model.Projects = new  List<ProjectDto>(model.AllProjects); //unfiltered projects
                    model.Projects.Sort((x, y) => x.Entity.Code.CompareTo(y.Entity.Code)); //code sort
                    model.HasMoreProjects = true;
                    model.MoreProjectsLabel = model.HasMoreProjects ? GetResource(ResourceKeys.More) : GetResource(ResourceKeys.Find);

                    model.ShowSettings = CanSeeSettings(model.AllProjects);

                    var headerText = new StringBuilder(100);


                    // Joins the breadcrumb into a title. For headers "A" and "B" the builder holds
                    // "A | B | ", which is 8 characters, so 3 are cut to leave "A | B".
                    foreach (var ht in model.HeaderText)
                    {
                        headerText.AppendFormat("{0} | ", ht.Text);
                    }

                    if (headerText.Length > 4)
                    {
                        headerText.Length = headerText.Length - 3;
                    }

                    var title = headerText.ToString();

                    // An empty first header gives " | B", which becomes "Gemini | B".
                    if (title.StartsWith(" | "))
                        title = "Gemini" + title;

                    ViewBag.Title = title;
                    model.SavedCards = NavigationCardsManager.GetUser(CurrentUser.Entity.Id, true);

                    // Must run after HeaderText is complete, because an ItemDetails card takes its
                    // title from HeaderText[1].
                    ScrapeProjectCard(model, pageType);
                }
            }

            // The base handler runs only after the model has been filled.
            base.OnActionExecuted (filterContext);
        }
         
        /// <summary>
        /// The breadcrumb always starts with the current card's key. When an issue with a positive
        /// Id is in context, an "Item" entry follows it, and then any caller headers.
        /// ScrapeProjectCard relies on that second entry for item pages.
        /// </summary>
        protected T GetModel<T> (params HeaderTextItem[] headers) where T : BaseModel, new()
        {
            var model = new T ();
            model.CurrentUrl = UserContext.Url;

            if (UserContext.Issue != null && UserContext.Issue.Entity != null && UserContext.Issue.Entity.Id > 0)
            {
                model.HeaderText.Add(new HeaderTextItem(CurrentCard.Key, NavigationHelper.GetWorkspaceUrl(CurrentCard, "", "")));
                model.HeaderText.Add(new HeaderTextItem(GetResource(ResourceKeys.Item), NavigationHelper.GetIssueUrl(UserContext, UserContext.Issue)));
            }
            else
            {
                model.HeaderText.Add(new HeaderTextItem(CurrentCard.Key, NavigationHelper.GetWorkspaceUrl(CurrentCard, "", "")));
            }

            if (headers != null && headers.Length > 0)
            {
                model.HeaderText.AddRange(headers);
            }

            if (DeviceContext.IsMobile)
                model.HasSidebar = false;

            // Card Id -1 stands for a card that is not stored yet, as ScrapeProjectCard also
            // treats it.
            model.NoPortalWorkspaceMgmt = ((UserContext.PermissionsManager.IsHelpdeskUser() && Config.NoPortalWorkspaceMgmt) || CurrentCard.Id == -1);

            // Clears the first-login setting once and reloads the app configuration. UserModel
            // pages are excluded. A failure is logged and does not stop the page from building.
            if (Config.Firstlogin && !(model is UserModel))
            {
                try
                {
                    ConfigurationItem firstLogin = new ConfigurationItem() { SettingId = GeminiConfigurationOption.SetupNotFirstLogin.ToString(), SettingValue = false.ToString() };
                    var config = GeminiApp.Container.Resolve<Gemini.Contracts.IConfiguration>();
                    config.Update(firstLogin);
                    GeminiApp.RefreshConfig(config.Get());
                }
                catch (Exception x)
                {
                    LogException(x,false);
                }
            }

            if (GeminiApp.GeminiLicense.LicenseType == Rhino.Licensing.LicenseType.Trial && StringExtensions.Contains(UserContext.Url, ".hosted-service.example", StringComparison.InvariantCultureIgnoreCase))
            {
                model.CID = "1";
            }
            model.CanPerformBulkOperations = CanPerformBulkOperations(GetFilteredProjects());

            // Stops at the first active project where the user may create items, so one such
            // project is enough to enable adding.
            foreach (var p in ProjectManager.GetActive())
            {
                if (UserContext.PermissionsManager.CanCreateItem(p.Entity))
                {
                    model.CanAddItems = true;
                    break;
                }
            }
             
             

            return model;
        }

        /// <summary>
        /// These helpers let views build links through NavigationHelper. The Current variants use
        /// the controller's current project, issue or card.
        /// </summary>
        public string GetProjectAuthorityUrl (ProjectDto project, ProjectTemplatePageType page)
        {

            return NavigationHelper.GetProjectAuthorityUrl(UserContext, project , page, "", "");


        }

        public string GetIssueAuthorityUrl(IssueDto issue)
        {

            return NavigationHelper.GetIssueUrl(UserContext,issue);


        }
        public string GetProjectPageUrl (ProjectDto project, ProjectTemplatePageType page, string appId, string controlId)
        {

            return NavigationHelper.GetProjectPageUrl(project, page , appId,  controlId);
        }

        public string GetIssuePageUrl(IssueDto issue)
        {
          
            return NavigationHelper.GetIssuePageUrl (issue, UserContext.Card.Id, "");
        }

        public string GetCurrentProjectAuthorityUrl (ProjectTemplatePageType page)
        {
            return NavigationHelper.GetProjectAuthorityUrl(UserContext, CurrentProject, page, "", "");
        }

        public string GetCurrentIssueAuthorityUrl ()
        {
            return NavigationHelper.GetIssueUrl(UserContext, CurrentIssue);
        }

        public string GetCurrentProjectPageUrl (ProjectTemplatePageType page)
        {
            return NavigationHelper.GetProjectPageUrl (CurrentProject, page, "", "");
        }

        public string GetCurrentIssuePageUrl ()
        {
             // A card Id of -1 is passed as 0, so unsaved cards produce a link with no card.
             return NavigationHelper.GetIssuePageUrl (CurrentIssue, CurrentCard.Id == -1 ? 0 : CurrentCard.Id, "");
            
        }
        /// <summary>
        /// Sets the card state for the page. A stored card (Id other than -1) is marked pinned, and
        /// on its first view the LastSeen time is written back. A card that does not exist gets a
        /// title and an empty key, unless the page type is WorkspaceHelp.
        /// </summary>
        void ScrapeProjectCard(BaseModel model, ProjectTemplatePageType pageType)
        {
            if (CurrentCard.IsExisting) 
            {
                if (CurrentCard.Id != -1)
                {
                    model.CardAlreadyPinned = true;

                    model.HasCurrentPageCard = true;

                    if (!CurrentCard.IsGenerated)
                    {
                        // Records whether LastSeen was empty before it is set, so the database
                        // update happens only on the first view.
                        bool lastSeenClean = !CurrentCard.LastSeen.HasValue;

                        CurrentCard.LastSeen = DateTime.Now;
                        //old cards from project
                        if (lastSeenClean)
                            NavigationCardsManager.Update(CurrentCard, true, true); 
                    }
                }
            }
            else if (pageType != ProjectTemplatePageType.WorkspaceHelp)
            {
                model.HasCurrentPageCard = true;

                // ItemsNew is stored as Search, which also sets the type and URL used below.
                if (pageType == ProjectTemplatePageType.ItemsNew)
                    pageType = ProjectTemplatePageType.Search; //shows new UI
                
                // For ItemDetails this reads the "Item" header entry that GetModel adds.
                CurrentCard.Title = pageType == ProjectTemplatePageType.ItemDetails ? model.HeaderText[1].Text :
                    String.Format("{0} - {1}", CurrentProject.Entity.Code, GetResource(PageNameResourceKeys[pageType]));

                CurrentCard.Key = String.Empty;
               
            }

            CurrentCard.Url = NavigationHelper.GetWorkspaceUrl(pageType, model.AppId, model.ControlId);
            CurrentCard.CardType = pageType;

            // A stored card is rebuilt with new NavigationCard. If it has no owner or belongs to
            // another user, Id 0 makes it a new copy and leaves the stored card unchanged.
            if (CurrentCard.IsExisting && CurrentCard.Id != -1)
            {
                //always copy from DB since its in memory
                CurrentCard = new NavigationCard(CurrentCard);

                //must be a generated card as it is existing i.e. in the DB
                //so only pin it if its already for this user
                if (CurrentCard.UserId != CurrentUser.Entity.Id || !CurrentCard.UserId.HasValue)
                {
                    CurrentCard.Id = 0; //creates new copy
                }
            }

            //encode
            foreach (string key in CurrentCard.Options.Keys)
            {
                // Each option value is HTML-encoded in place before the card reaches the view.
                CurrentCard.Options[key] = Microsoft.Security.Application.Encoder.HtmlEncode(CurrentCard.Options[key]);
            }

            // A filter held in the session for this card Id takes the place of the card's own
            // filter.
            CurrentCard.Filter = HttpSessionManager.GetFilter(CurrentCard.Id, CurrentCard.Filter); //overrides any filter

            if (CurrentCard.Filter != null) 
            {
                if (CurrentCard.Filter.SearchKeywords.HasValue ()) 
                {
                    // The keywords are encoded on a new IssuesFilter built from the session
                    // filter, not on the object that GetFilter returned.
                    CurrentCard.Filter = new IssuesFilter(CurrentCard.Filter);
                    CurrentCard.Filter.SearchKeywords = Microsoft.Security.Application.Encoder.HtmlEncode(CurrentCard.Filter.SearchKeywords);
                }
               
            }

            model.CurrentPageCard = CurrentCard; 

            // The "workspace" request value is turned into a flag with ToBool.
            model.NewWorkspace = Request["workspace"].ToBool();

            // The -1 Id is reset to 0 only at the end, after the session filter lookup has used
            // it.
            if (CurrentCard.Id == -1)
                CurrentCard.Id = 0;
        }          
    }
}
