using System.Collections.Generic;
using Solvalix.Foundation.Commons;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// The state every full page shares: the header trail, the workspace menu, the projects the
    /// project picker lists, the saved and current page cards, and the page's own flags.
    /// BaseViewController fills most of it after the action has run.
    /// </summary>
    public class BaseModel
    {
        public BaseModel()
        {
            HeaderText = new List<HeaderTextItem>();
            ProjectMenu = new List<MenuOption>();
            Projects = new List<ProjectDto>();
            AllProjects = new List<ProjectDto>();
            SavedCards = new List<NavigationCard>();
            HasSidebar = true;
            DisplayPageActions = true;
            CurrentUrl = string.Empty;
            AppId = string.Empty;
            ControlId = string.Empty;
        }

        public List<HeaderTextItem> HeaderText { get; set; }

        public List<MenuOption> ProjectMenu { get; set; }

        public ProjectTemplatePageType PageType { get; set; }

        /// <summary>
        /// Projects is the picker's list, sorted by code; AllProjects keeps the order the projects
        /// came in.
        /// </summary>
        public List<ProjectDto> Projects { get; set; }

        public List<ProjectDto> AllProjects { get; set; }

        public bool HasMoreProjects { get; set; }

        public string MoreProjectsLabel { get; set; }

        public bool ShowSettings { get; set; }

        public List<NavigationCard> SavedCards { get; set; }

        public NavigationCard CurrentPageCard { get; set; }

        public bool HasCurrentPageCard { get; set; }

        public bool CardAlreadyPinned { get; set; }

        public bool HasPinnedItem { get; set; }

        public bool CanPinPage { get; set; }

        public bool NewWorkspace { get; set; }

        public bool HasSidebar { get; set; }

        public bool DisplayPageActions { get; set; }

        public bool NoPortalWorkspaceMgmt { get; set; }

        public bool CanPerformBulkOperations { get; set; }

        public bool CanAddItems { get; set; }

        public string CurrentUrl { get; set; }

        public string CID { get; set; }

        /// <summary>
        /// The app and control that render a custom page.
        /// </summary>
        public string AppId { get; set; }

        public string ControlId { get; set; }

        public InstantItemFilterModel Filter { get; set; }

        /// <summary>
        /// Inline CSS a page injects, such as the planner's and the calendar's colours.
        /// </summary>
        public string Styles { get; set; }
    }
}
