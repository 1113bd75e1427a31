/*
 * Gives every Razor view a shared base that reads the per-request user context and device context
 * out of the ViewBag and answers common questions from them. Localisation lookups, project and
 * item permission checks and the licensing check for the add-coworkers prompt all go through the
 * UserContext stored under ViewBag.Context, so the controller must put it there before the view
 * renders. Theme names are fixed strings. The build number is read once and kept in a static field
 * that all views share.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Rhino.Licensing;
using System.Web.Mvc;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Extensibility;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Base class for all Views within Gemini.  This provides basic behaviors like security, events and extensions
    /// This class encapsulates primarily
    /// 1. User context (org, prefs, user, project cookies, cookies, email, permissions etc)
    /// 2. Extension events (for apps, user control etc)
    /// </summary>
    public abstract class BaseViewPage : WebViewPage
    {
        #region Properties

        /// <summary>
        /// Always "default"; no per-user or per-project theme is looked up here.
        /// </summary>
        public string ThemeName
        {
            get
            {
                return "default";
            }
        }

        /// <summary>
        /// Pairs with ThemeCssZipped: the same fixed bundle name, once plain and once as its
        /// pre-gzipped copy.
        /// </summary>
        public string ThemeCss
        {
            get
            {
                return "all.default.desktop.min.css";
            }
        }
        public string ThemeCssZipped
        {
            get
            {
                return "all.default.desktop.min.gz.css";
            }
        }

        /// <summary>
        /// Read through dynamic, so a missing or wrongly typed ViewBag.Context fails only at
        /// runtime; every helper below depends on this property.
        /// </summary>
        public UserContext GeminiContext
        {
            get
            {
                dynamic vb = this.ViewBag;

                return vb.Context;
            }
        }

        /// <summary>
        /// Same dynamic ViewBag lookup as GeminiContext, here for the DeviceContext entry.
        /// </summary>
        public DeviceContext DeviceContext
        {
            get
            {
                dynamic vb = this.ViewBag;

                return vb.DeviceContext;
            }
        }

        /// <summary>
        /// Static, so it is shared by all views and requests and filled lazily on the first read of
        /// BuildNumber.
        /// </summary>
        static string _buildNumber = null;

        public string BuildNumber
        {
            get
            {
                if(_buildNumber == null)
                    _buildNumber = GeminiVersion.RevisionNumber;

                return _buildNumber;
            }
        }

        /// <summary>
        /// A user id of -1 marks the anonymous user; any other id counts as signed in.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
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

        #endregion

        #region Methods
        /// <summary>
        /// Hands the current context to LocalizationHelper so the string is resolved for this
        /// request's user.
        /// </summary>
        public string GetResource(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResource(GeminiContext, id, options);
        }

        public string GetStandardResource(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetStandardResource(GeminiContext, id, options);
        }

        /// <summary>
        /// Makes exactly the same LocalizationHelper.GetResource call as GetResource.
        /// </summary>
        public string GetResourceTemplate(string id, Resourcing options = Resourcing.None)
        {
            return LocalizationHelper.GetResource(GeminiContext, id, options);
        }

        /// <summary>
        /// Returns false instead of dereferencing when the context or project is absent; a project
        /// id of 0 or below also counts as not in a project.
        /// </summary>
        public bool IsInProject()
        {
            return GeminiContext != null && GeminiContext.Project != null && GeminiContext.Project.Entity.Id > 0;
        }

        /// <summary>
        /// Adds IsAuthenticated to the IsInProject conditions, and evaluates it first.
        /// </summary>
        public bool IsInProjectAuthenticated()
        {
            return IsAuthenticated && GeminiContext != null && GeminiContext.Project != null && GeminiContext.Project.Entity.Id > 0;
        }

        public bool IsHelpDeskMode()
        {
            // True when the user belongs to the configured help-desk group within the current
            // project.
            return GeminiContext.PermissionsManager.IsInGroup(GeminiContext.Config.HelpDeskModeGroup, GeminiContext.Project.Entity.Id);
        }

        public bool CanSeeProjectArea(AreaVisibility area)
        {
            return GeminiContext.PermissionsManager.CanSeeArea(area, GeminiContext.Project);
        }

        public bool CanSeeItemAttribute(ItemAction action, ItemAttributeVisibility attribute)
        {
            // Uses the project of the current issue, not the context's project.
            return GeminiContext.PermissionsManager.CanSeeAttribute(action, attribute, GeminiContext.Issue.Project, GeminiContext.Issue);
        }

        public bool CanSeeItem()
        {
            return GeminiContext.PermissionsManager.CanSeeItem(GeminiContext.Project.Entity, GeminiContext.Issue);
        }

        /// <summary>
        /// Checks against the context's project and issue; commentId is passed through unchanged
        /// and defaults to 0.
        /// </summary>
        public bool CanDoItemAction(UserAction action, ItemAttributeVisibility attribute, int commentId = 0)
        {
            return GeminiContext.PermissionsManager.CanDoAction(action, attribute, GeminiContext.Project.Entity, GeminiContext.Issue, commentId);
        }

        /// <summary>
        /// Checks against the given issue and that issue's own project, with comment id 0.
        /// </summary>
        public bool CanDoItemAction(UserAction action, ItemAttributeVisibility attribute, IssueDto issue)
        {
            return GeminiContext.PermissionsManager.CanDoAction(action, attribute, issue.Project, issue, 0);
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Only global admins can get true. With checkActions the user must have the CWOpened
        /// experience and not CWClosed; without it that step is skipped. Then only a trial or free
        /// license gives true, e.g. admin, checkActions false, trial license gives true.
        /// </summary>
        public bool ShowAddCoworkers(bool checkActions = true)
        {
            var context = this.GeminiContext;

            if (context.User.IsGlobalAdmin)
            {
                if (!checkActions || (!context.User.Entity.HasExperienced(Commons.Entity.User.UserExperience.CWClosed) && context.User.Entity.HasExperienced(Commons.Entity.User.UserExperience.CWOpened)))
                    return GeminiApp.GeminiLicense.LicenseType == LicenseType.Trial || GeminiApp.GeminiLicense.IsFree;
            }

            return false;
        }
        #endregion

        #region Extensions
        /// <summary>
        /// Delegates to the AppManager singleton.
        /// </summary>
        public string GetAppUrl(string appId, string view)
        {
            return AppManager.Instance.GetAppUrl(appId, view);
        }
        #endregion

    }
}
