/*
 * A workspace card that points at a project, an issue or a URL. It carries a filter, string
 * options and a nested CardDataOptions settings tree. The settings, options and filter are used as
 * objects in code and stored as JSON through the protected Data, OptionsData and FilterData
 * properties. IncrementBadge records changed item ids in the badge and alert lists according to
 * the highlight and subscription settings. The badge count properties then read those lists back
 * for display.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Newtonsoft.Json;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable, XmlInclude(typeof(NavigationCard))]
    public class NavigationCard : BaseEntity
    {
        /// <summary>
        /// This is a public mutable static that supplies each new card's Color. Changing it affects
        /// only cards created afterwards.
        /// </summary>
        public static string DefaultColor = "#A59595";

        /// <summary>
        /// All nested objects are created up front, so the computed properties and IncrementBadge
        /// can dereference CardData, Options and Filter without null checks.
        /// </summary>
        public NavigationCard()
        {
            ProjectId = null;
            IssueId = null;
            CardType = ProjectTemplatePageType.None;
            Key = String.Empty;
            Title = String.Empty;
            CardData = new CardDataOptions();
            Options = new ConcurrentDictionary<string, string>();
            Url = String.Empty;
            OriginatorCardId = null;
            LastSeen = null;
            Sequence = 1;
            IsGenerated = false;
            Color = DefaultColor;

            VisibleToAnonymousUser = false;
            VisibleToAuthenticatedUser = false;
            Filter = new IssuesFilter();
        }

        /// <summary>
        /// A null source returns a card with the defaults set by this().
        /// </summary>
        public NavigationCard(NavigationCard source): this()
        {
            if (source == null)
                return;

            Id = source.Id;
            UserId = source.UserId;
            ProjectId = source.ProjectId;
            IssueId = source.IssueId;
            CardType = source.CardType;
            Key = source.Key;
            Title = source.Title;
            CardData = source.CardData;
            // Options and Filter are copied into new objects rather than shared with the source.
            Options = new ConcurrentDictionary<string, string>(source.Options);
            Filter = new IssuesFilter(source.Filter);
            Url = source.Url;
            OriginatorCardId = source.OriginatorCardId;
            LastSeen = source.LastSeen;
            Sequence = source.Sequence;
            IsGenerated = source.IsGenerated;
            Color = source.Color;

            VisibleToAnonymousUser = source.VisibleToAnonymousUser;
            VisibleToAuthenticatedUser = source.VisibleToAuthenticatedUser;

            Created = source.Created;
            // Reading source.Data serializes the source settings to JSON, and setting it parses
            // them back. This replaces the CardData reference assigned above with this card's own
            // object.
            Data = source.Data;
            Timestamp = source.Timestamp;
        }

        public int? ProjectId { get; set; }
        public int? IssueId { get; set; }
        public int? UserId { get; set; }
        public ProjectTemplatePageType CardType { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public ConcurrentDictionary<string, string> Options { get; set; }
        public string Url { get; set; }
        public int? OriginatorCardId { get; set; }
        public DateTime? LastSeen { get; set; }
        /// <summary>
        /// Counts the item ids recorded by IncrementBadge; chat badges are not included.
        /// </summary>
        public int BadgeCount {
            get {
                return CardData.Badges.Count;
            }
        }
        /// <summary>
        /// Adds the chat badges, kept separately in CardData.Chat, to the card's own badge count.
        /// </summary>
        public int TotalBadgeCount
        {
            get
            {
                return BadgeCount + CardData.Chat.BadgeCount;
            }
        }
        public int Sequence { get; set; }
        public bool IsGenerated { get; set; }
        public string BadgeCountLabel
        {
            get {
                // Totals of 6 and above show as "5+", so a total of 5 shows "5" and a total of 6
                // shows "5+".
                if (TotalBadgeCount >= 6)
                {
                    return "5+";
                }
                return TotalBadgeCount.ToString();
            }
        }
        public string ShortDisplay { get { return Title.ToMaxMore(30); } }
        public string Color { get; set; }
        public bool VisibleToAnonymousUser { get; set; }
        public bool VisibleToAuthenticatedUser { get; set; }
        public bool NewWindow { get; set; }
        public CardDataOptions CardData { get; set; }
        public IssuesFilter Filter { get; set; }
        /// <summary>
        /// The per-card settings tree, stored as one JSON value through Data. The constructor
        /// creates every list and nested object, and sets HighlightChanges, ShowBadgeCounts, Lock
        /// and EnableChat to true.
        /// </summary>
        public class CardDataOptions
        {
            public CardDataOptions()
            {
                Badges = new List<int>();
                Alerts = new List<int>();
                AlertsLastSent = null;
                Subscription = new SubscriptionSettings();
                Reports = new ReportSettings();
                Comment = String.Empty;
                SharedGroups = new List<int>();
                SharedUsers = new List<int>();
                Dashboard = new DashboardOptions();
                HighlightChanges = true;
                ShowBadgeCounts = true;
                Lock = true;
                EnableChat = true;
                Chat = new ChatOptions();
                Menu = new MenuOptions();
                Taxonomy = String.Empty;
                State = new WorkspaceState();
            }

            /// <summary>
            /// Item ids recorded while highlighting or badge counts are on, trimmed by
            /// IncrementBadge to the 100 most recently added.
            /// </summary>
            public List<int> Badges { get; set; }
            /// <summary>
            /// Item ids recorded while the Created, Updated or Commented subscription flag is set.
            /// Unlike Badges, this list has no cap.
            /// </summary>
            public List<int> Alerts { get; set; }
            public DateTime? AlertsLastSent { get; set; }
            public SubscriptionSettings Subscription { get; set; }
            public ReportSettings Reports { get; set; }
            public DashboardOptions Dashboard { get; set; }
            public ChatOptions Chat { get; set; }
            public MenuOptions Menu { get; set; }

            public class WorkspaceState
            {
                public WorkspaceState()
                {
                    ActiveView = string.Empty;
                }
                public bool AlwaysShow { get; set; }
                public string ActiveView { get; set; }
            }

            public class MenuOptions
            {
                public class MenuOption
                {
                    public MenuOption()
                    {

                    }
                    public ProjectTemplatePageType PageType { get; set; }
                    public string AppId { get; set; }
                    public string ControlId { get; set; }
                }
                public MenuOptions()
                {
                    Menus = new List<MenuOption>();
                }
                public List<MenuOption> Menus { get; set; }
            }
            public class ChatOptions
            {
                public ChatOptions()
                {
                    Badges = new List<int>();
                }
                public List<int> Badges { get; set; }
                public int BadgeCount {
                    get {
                        return Badges.Count;
                    }
                }

                /// <summary>
                /// Adds id only once, so a repeated id does not raise BadgeCount.
                /// </summary>
                public void IncrementBadge(int id)
                {
                    if (!Badges.Contains(id))
                    {
                        Badges.Add(id);
                    }
                }
            }
            public class SubscriptionSettings
            {
                public SubscriptionSettings()
                {
                    Users = new List<int>();
                    Groups = new List<int>();
                }

                public bool Created { get; set; }
                public bool Updated { get; set; }
                public bool Commented { get; set; }
                public bool IndividualAlert { get; set; }
                public List<int> Users { get; set; }
                public List<int> Groups { get; set; }
            }
            public class DashboardOptions
            {
                public DashboardOptions()
                {
                    Items = new List<string>();
                }

                public List<string> Items { get; set; }
                public bool AlwaysShow { get; set; }
            }
            public class ReportSettings
            {
                public ReportSettings()
                {
                    ExcelReports = new List<string>();
                    EmailGroups = new List<int>();
                    EmailUsers = new List<int>();
                    Interval = String.Empty;
                    CronPeriod = String.Empty;
                    ReportLastSent = null;
                }

                /// <summary>
                /// True only when at least one Excel report is listed. Recipients and schedule
                /// fields do not affect it.
                /// </summary>
                public bool SendReport
                {
                    get
                    {
                        return ExcelReports != null && ExcelReports.Count > 0;
                    }
                }
                public List<string> ExcelReports { get; set; }
                public List<int> EmailGroups { get; set; }
                public List<int> EmailUsers { get; set; }
                public String Interval { get; set; }
                public int CronDayOfMonth { get; set; }
                public int CronDayOfWeek { get; set; }
                public int CronMinutes { get; set; }
                public int CronMonth { get; set; }
                public String CronPeriod { get; set; }
                public int CronTimeHour { get; set; }
                public int CronTimeMin { get; set; }
                public DateTime? ReportLastSent { get; set; }
            }

            public string Comment { get; set; }
            public bool Lock { get; set; }
            public bool EnableChat { get; set; }
            public bool EnableOthersToSequence { get; set; }
            public List<int> SharedGroups { get; set; }
            public List<int> SharedUsers { get; set; }
            /// <summary>
            /// True when at least one user or group is shared with; a null list counts as empty.
            /// </summary>
            public bool IsShared
            {
                get
                {
                    return (SharedUsers != null && SharedUsers.Count > 0) || (SharedGroups != null && SharedGroups.Count > 0);
                }
            }
            public bool HighlightChanges { get; set; }
            public bool ShowBadgeCounts { get; set; }
            public string Taxonomy { get; set; }

            public WorkspaceState State { get; set; }
        }
        /// <summary>
        /// Joins Key and Title with a spaced hyphen; for example, "ABC" and "Bugs" give "ABC -
        /// Bugs".
        /// </summary>
        public string Display {
            get
            {
                return string.Format("{0} - {1}", Key, Title);
            }
        }

        /// <summary>
        /// An Id of -1 maps to 0; every other Id, including 0, is returned unchanged.
        /// </summary>
        public int UrlId
        {
            get
            {
                if (Id == -1)
                {
                    return 0;
                }
                return Id;
            }
        }
        /// <summary>
        /// A card can report Locked only when its OriginatorCardId is positive and CardData.Lock is
        /// set. A null OriginatorCardId counts as 0.
        /// </summary>
        public bool Locked {
            get
            {
                return OriginatorCardId.GetValueOrDefault() > 0 && CardData.Lock;
            }
        }
        /// <summary>
        /// The JSON form of CardData for storage, hidden from the JSON serializer so the settings
        /// are not written twice. A value that fails HasValue resets CardData to default settings.
        /// </summary>
        [JsonIgnore]
        protected string Data
        {
            get
            {
                return CardData.ToJson();
            }
            set
            {
                CardData = value.HasValue() ? value.FromJson<CardDataOptions>() : new CardDataOptions();
            }
        }

        /// <summary>
        /// The JSON form of Options for storage, also hidden from the JSON serializer. A value that
        /// fails HasValue resets Options to an empty dictionary.
        /// </summary>
        [JsonIgnore]
        protected string OptionsData
        {
            get
            {
                return Options.ToJson();
            }
            set
            {
                try
                {
                    Options = value.HasValue() ? value.FromJson<ConcurrentDictionary<string,string>>() : new ConcurrentDictionary<string, string>();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// A stored value that fails HasValue is replaced by a project filter built from UserId and
        /// ProjectId, with null taken as 0. The result therefore depends on those ids being set
        /// before this property is set.
        /// </summary>
        [JsonIgnore]
        protected string FilterData
        {
            get
            {
                return Filter.ToJson();
            }
            set
            {
                Filter = value.HasValue() ? value.FromJson<IssuesFilter>() : IssuesFilter.CreateProjectFilter(UserId.GetValueOrDefault(), ProjectId.GetValueOrDefault());
            }
        }
        /// <summary>
        /// An Id of 0 returns Url unchanged; any other Id gives a workspace path, with -1 written
        /// as 0. For example, Id 7 and Url "items" give "workspace/7/items", and Id -1 gives
        /// "workspace/0/items".
        /// </summary>
        public string GetCardUrl()
        {
            if (Id == 0)
                return Url;
            
            return string.Format("workspace/{0}/{1}",(Id == -1)? 0:Id, Url);
        }

        /// <summary>
        /// True only when id appears in both the badge list and the alert list.
        /// </summary>
        public bool HasItemId(int id)
        {
            return CardData.Badges.Contains(id) && CardData.Alerts.Contains(id);
        }

        /// <summary>
        /// Records a changed item id. Each list is locked on its own instance while it changes. If
        /// a setting turns badges or alerts off, that list is emptied instead of added to.
        /// </summary>
        public void IncrementBadge(int id)
        {
            lock (CardData.Badges)
            {
                if (!CardData.HighlightChanges && !CardData.ShowBadgeCounts)
                {
                    CardData.Badges.Clear();
                }
                else
                {
                    if (!CardData.Badges.Contains(id))
                    {
                        CardData.Badges.Add(id);
                    }

                    // Removes the oldest ids from the front to keep 100. For example, 101 ids lose
                    // the first one, and 150 ids loaded from storage lose the first 50.
                    if (CardData.Badges.Count > 100)
                    {
                        CardData.Badges.RemoveRange(0, CardData.Badges.Count - 100);
                    }
                }
            }

            lock (CardData.Alerts)
            {
                // Alerts are collected only while at least one subscription event is chosen; with
                // none chosen, the list is cleared.
                if (!CardData.Subscription.Commented && !CardData.Subscription.Created && !CardData.Subscription.Updated)
                {
                    CardData.Alerts.Clear();
                }
                else
                {
                    if (!CardData.Alerts.Contains(id))
                    {
                        CardData.Alerts.Add(id);
                    }
                }
            }
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
