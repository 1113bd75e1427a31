/*
 * Serves as the base class for Razor views, giving them the current user context, theme file
 * names, localized text and permission checks. The context comes from ViewBag.Context when the
 * controller set it, otherwise from GeminiApp.UserContext(), and it is looked up again on every
 * read of GeminiContext. Permission helpers pass the context's PermissionsManager either the
 * context's own project and issue or, in one overload, an issue given by the caller, so views must
 * have those set before calling them.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using static Solvalix.Gemini.Commons.Entity.Project;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using NHibernate.Criterion;
using System.Web.Mvc;
using System.Web.Security;
using static Solvalix.Gemini.Commons.Entity.User;

namespace Solvalix.Gemini.Infrastructure
{
    public abstract class BaseViewPage<T> : WebViewPage<T>
    {
        /// <summary>
        /// Theme name and both stylesheet file names are fixed strings, whatever the user or
        /// project.
        /// </summary>
        public string ThemeName
        {
            get { return "default"; }
        }

        public string ThemeCss
        {
            get { return "default.min.css"; }
        }

        public string ThemeCssZipped
        {
            get { return "default.min.gz.css"; }
        }

        public UserContext GeminiContext
        {
            get
            {
                // The ?? fallback gives a context to views rendered without a controller-supplied
                // one, since ViewBag returns null for an unset member instead of throwing.
                return ViewBag.Context ?? GeminiApp.UserContext();
            }
        }

        public DeviceContext DeviceContext
        {
            get
            {
                return ViewBag.DeviceContext;
            }
        }

        /// <summary>
        /// A static field in a generic class exists once per closed type, so each model type T
        /// keeps its own cached copy, filled on first read.
        /// </summary>
        private static string _buildNumber;
        public string BuildNumber
        {
            get
            {
                if (_buildNumber == null)
                    _buildNumber = GeminiVersion.RevisionNumber;

                return _buildNumber;
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                // Only a user id of -1 counts as signed out; any other id, including 0, counts as
                // authenticated.
                return !(GeminiContext.User.Entity.Id == -1);
            }
        }

        public string AssetsPath
        {
            get
            {
                return GeminiContext.AssetsUrl;
            }
        }

        public string GetResource(string id, Solvalix.Foundation.Commons.Enums.Resourcing options = Solvalix.Foundation.Commons.Enums.Resourcing.None)
        {
            return Solvalix.Gemini.Infrastructure.Helpers.LocalizationHelper.GetResource(GeminiContext, id, options);
        }

        public string GetResourceTemplate(string id, Solvalix.Foundation.Commons.Enums.Resourcing options = Solvalix.Foundation.Commons.Enums.Resourcing.None)
        {
            // Calls the same helper with the same arguments as GetResource, so both return the
            // same text.
            return Solvalix.Gemini.Infrastructure.Helpers.LocalizationHelper.GetResource(GeminiContext, id, options);
        }

        public string GetStandardResource(string id, Solvalix.Foundation.Commons.Enums.Resourcing options = Solvalix.Foundation.Commons.Enums.Resourcing.None)
        {
            return Solvalix.Gemini.Infrastructure.Helpers.LocalizationHelper.GetStandardResource(GeminiContext, id, options);
        }

        public bool IsInProject()
        {
            // Requires a positive project id, so a project with id 0 or less counts as outside any
            // project.
            return GeminiContext != null && GeminiContext.Project != null && GeminiContext.Project.Entity.Id > 0;
        }

        public bool IsInProjectAuthenticated()
        {
            return IsAuthenticated && GeminiContext != null && GeminiContext.Project != null && GeminiContext.Project.Entity.Id > 0;
        }

        public bool IsHelpDeskMode()
        {
            // No null checks run here, unlike IsInProject, so a project must be set in the
            // context.
            return GeminiContext.PermissionsManager.IsInGroup(GeminiContext.Config.HelpDeskModeGroup,
                    GeminiContext.Project.Entity.Id);
        }

        public bool CanSeeProjectArea(AreaVisibility area)
        {
            return GeminiContext.PermissionsManager.CanSeeArea(area, GeminiContext.Project);
        }

        public bool CanSeeItemAttribute(ItemAction action, ItemAttributeVisibility attribute)
        {
            // Checks against the project the current issue belongs to, not the page's current
            // project.
            return GeminiContext.PermissionsManager.CanSeeAttribute(action, attribute, GeminiContext.Issue.Project, GeminiContext.Issue);
        }

        public bool CanSeeItemCustom(ItemAction action, string id)
        {
            return GeminiContext.PermissionsManager.CanSeeCustom(action, id, GeminiContext.Issue.Project, GeminiContext.Issue);
        }

        public bool CanSeeItem()
        {
            return GeminiContext.PermissionsManager.CanSeeItem(GeminiContext.Project.Entity, GeminiContext.Issue);
        }

        public bool CanDoItemAction(UserAction action, ItemAttributeVisibility attribute, int commentId = 0)
        {
            return GeminiContext.PermissionsManager.CanDoAction(action, attribute, GeminiContext.Project.Entity, GeminiContext.Issue, commentId);
        }

        public bool CanDoItemAction(UserAction action, ItemAttributeVisibility attribute, IssueDto issue)
        {
            // This overload takes the project from the given issue and passes no comment id.
            return GeminiContext.PermissionsManager.CanDoAction(action, attribute, issue.Project, issue);
        }

        public bool ShowAddCoworkers(bool checkActions = true)
        {
           
            var context = GeminiContext;

            // True only for a global admin on a trial or free licence; with checkActions on, the
            // user must also have created an issue and not yet added a coworker.
            if (context.User.IsGlobalAdmin)
                 if (!checkActions || (!context.User.Entity.HasExperienced(UserExperience.AddedCoworker)
                    && context.User.Entity.HasExperienced(UserExperience.CreatedIssue)))
                    return GeminiApp.GeminiLicense.LicenseType == Rhino.Licensing.LicenseType.Trial || GeminiApp.GeminiLicense.IsFree;
            return false;
        }
        
        public string GetAppUrl(string appId, string view)
        {
            return AppManager.Instance.GetAppUrl(appId, view);
        }
    }
}
