/*
 * Defines the settings model for a navigation card, grouped into menu, subscription, interaction,
 * Excel report, e-mail schedule and dashboard sections. Alongside it is a bulk-edit model that
 * pairs field names with field models and holds issue ids as one string. The card's constructor
 * gives nine select lists an empty MultiSelectList and creates the card, card data, dashboard and
 * page app list. This lets a view enumerate them before any data is loaded. The int and string id
 * arrays that it does not assign stay null.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class BulkModel
    {
        public List<Pair<string, BaseFieldModel>> Fields { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string IssueIds { get; set; }

        public BulkModel()
        {
            IssueIds = string.Empty;
            Fields = new List<Pair<string, BaseFieldModel>>();
        }
    }

    /// <summary>
    /// Inherits the attribute visibility list and indexer from BaseIssueModel.
    /// </summary>
    public class AppNavCardModel : BaseIssueModel
    {
        public int Id { get; set; }
        public NavigationCard Card { get; set; }
        public CardDataModel CardItems { get; set; }

        public string Key { get; set; }
        public string Title { get; set; }
        public string Comment { get; set; }
        public string Color { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Declared as a field, not a property, so MVC's default model binder, which binds
        /// properties only, leaves it untouched on post.
        /// </summary>
        public bool AutoCompleteUsers;

        // List
        public bool MenuGrid { get; set; }
        public bool MenuBoard { get; set; }
        public bool MenuCalendar { get; set; }
        public bool MenuTimeline { get; set; }
        public bool MenuProgress { get; set; }
        /// <summary>
        /// Each entry is a selectable page app; WorkspaceAddModel holds the same list type.
        /// </summary>
        public List<AppNavCardModel.MenuModel> PageApps { get; set; }

        public IEnumerable<SelectListItem> Taxonomies { get; set; }

        // Subscription
        public bool SubscribeOnCreated { get; set; }
        public bool SubscribeOnUpdated { get; set; }
        public bool SubscribeOnCommented { get; set; }
        public bool IndividualAlerts { get; set; }

        public IEnumerable<SelectListItem> SubscriptionGroups { get; set; }
        public IEnumerable<SelectListItem> SubscriptionUsers { get; set; }
        public int[] SubscriptionGroupsList { get; set; }
        public int[] SubscriptionUsersList { get; set; }

        // Interaction
        public bool Lock { get; set; }
        public bool EnableChat { get; set; }
        public int[] InteractionGroupList { get; set; }
        public int[] InteractionUserList { get; set; }
        public bool EnableOthersToSequence { get; set; }

        // Excel Report
        public int[] ReportsGroupList { get; set; }
        public int[] ReportsUserList { get; set; }
        public string[] ReportsExcelList { get; set; }

        // Email List
        public string  EmailInterval { get; set; }
        /// <summary>
        /// The schedule parts are plain numbers with no range checks here, so any int is accepted.
        /// </summary>
        public int     CronDayOfMonth { get; set; }
        public int     CronDayOfWeek { get; set; }
        public int     CronMinutes { get; set; }
        public int     CronMonth { get; set; }
        public string  CronPeriod { get; set; }
        public int     CronTimeHour { get; set; }
        public int     CronTimeMin { get; set; }
        public bool    ShowBadgeCounts { get; set; }
        public bool HighlightChanges { get; set; }

        public IEnumerable<SelectListItem> EmailToGroups { get; set; }
        public IEnumerable<SelectListItem> EmailToUsers { get; set; }

        public int[] EmailToListGroups { get; set; }
        public int[] EmailToListUsers { get; set; }

        // Dashboard
        public int[] ChangedItems { get; set; }
        public string[] DashboardItems { get; set; }
        public string EmailMessage { get; set; }
        public string EmailSubject { get; set; }

        /// <summary>
        /// A selectable page app, identified by app and control id strings, with a selected flag
        /// and a caption.
        /// </summary>
        public class MenuModel
        {
            public String AppId { get; set; }

            public String ControlId { get; set; }

            public bool Selected { get; set; }

            public String Caption { get; set; }
        }

        public class DashboardModel
        {
            /// <summary>
            /// Entries are unnamed triples read as Item1 to Item3, so every place that builds or
            /// reads them must use the same order.
            /// </summary>
            public List<Tuple<String, bool, string>> Items { get; set; }

            public DashboardModel()
            {
                Items = new List<Tuple<String, bool, string>>();
            }
        }

        public IEnumerable<SelectListItem> InteractionGroups { get; set; }
        public IEnumerable<SelectListItem> InteractionUsers { get; set; }
        public IEnumerable<SelectListItem> ReportsExcelListItem { get; set; }
        public IEnumerable<SelectListItem> ReportsGroupListItem { get; set; }
        public IEnumerable<SelectListItem> ReportsUserListItem { get; set; }

        public DashboardModel Dashboard { get; set; }

        public AppNavCardModel()
        {
            CardItems = new CardDataModel();
            Card = new NavigationCard();
            Owner = string.Empty;

            // Each select list starts empty so views can render it without null checks; Taxonomies
            // is not set here and stays null.
            ReportsUserListItem = new MultiSelectList(new List<ListItem>());
            ReportsExcelListItem = new MultiSelectList(new List<ListItem>());
            ReportsGroupListItem = new MultiSelectList(new List<ListItem>());
            InteractionUsers = new MultiSelectList(new List<ListItem>());
            InteractionGroups = new MultiSelectList(new List<ListItem>());
            EmailToUsers = new MultiSelectList(new List<ListItem>());
            EmailToGroups = new MultiSelectList(new List<ListItem>());
            SubscriptionGroups = new MultiSelectList(new List<ListItem>());
            SubscriptionUsers = new MultiSelectList(new List<ListItem>());
            Dashboard = new DashboardModel();
            // Starts as an empty array; SubscriptionGroupsList, EmailToListUsers and the other id
            // arrays are not assigned and remain null.
            DashboardItems = new string[0];
            // Follow, clear and e-mail read ChangedItems.Length: none chosen is refused, not a null reference.
            ChangedItems = new int[0];
            PageApps = new List<MenuModel>();
        }
    }
}
