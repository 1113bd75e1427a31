/*
 * A settable view model of page state: project menus and lists, header text, pinned navigation
 * cards, the current url, and flags for sidebar, pinning, bulk operations and adding items. The
 * constructor gives every list and the filter a fresh, empty instance. It turns the sidebar,
 * pinning and page actions on and sets AppId and ControlId to empty strings. Every other member
 * keeps its type default until something assigns it.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Commons;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// Page and menu state shared by every full-page view model. BaseViewController fills it
    /// after the action has run (menu, projects, header, saved cards, page card); GetModel sets
    /// the header, url and permission flags when the model is made.
    /// </summary>
    public class BaseModel
    {
        /// <summary>
        /// Each instance gets its own lists, so changes to one model's menu, projects or saved
        /// cards never reach another model.
        /// </summary>
        public BaseModel()
        {
            ProjectMenu = new List<MenuOption>();
            HeaderText = new List<HeaderTextItem>();
            Projects = new List<ProjectDto>();
            AllProjects = new List<ProjectDto>();
            SavedCards = new List<NavigationCard>();
            Filter = new InstantItemFilterModel();
            HasSidebar = true;
            CanPinPage = true;
            DisplayPageActions = true;
            AppId = string.Empty;
            ControlId = string.Empty;
        }

        public List<MenuOption> ProjectMenu { get; set; }

        /// <summary>
        /// Not set by the constructor, so it holds the enum's zero value until assigned.
        /// </summary>
        public ProjectTemplatePageType PageType { get; set; }

        public List<ProjectDto> AllProjects { get; set; }

        public List<ProjectDto> Projects { get; set; }

        public bool HasMoreProjects { get; set; }

        public string MoreProjectsLabel { get; set; }

        public bool ShowSettings { get; set; }

        public List<HeaderTextItem> HeaderText { get; set; }

        public List<NavigationCard> SavedCards { get; set; }

        public string CurrentUrl { get; set; }

        public bool HasSidebar { get; set; }

        public bool NoPortalWorkspaceMgmt { get; set; }

        public string CID { get; set; }

        public bool CanPerformBulkOperations { get; set; }

        public bool CanAddItems { get; set; }

        public bool CanPinPage { get; set; }

        public bool CardAlreadyPinned { get; set; }

        /// <summary>
        /// This is a separate flag, and nothing here ties it to CurrentPageCard, which starts null.
        /// </summary>
        public bool HasCurrentPageCard { get; set; }

        public bool HasPinnedItem { get; set; }

        public NavigationCard CurrentPageCard { get; set; }

        public bool NewWorkspace { get; set; }

        public bool DisplayPageActions { get; set; }

        public string AppId { get; set; }

        public string ControlId { get; set; }

        public InstantItemFilterModel Filter { get; set; }

        public string Styles { get; set; }
    }
}
