/*
 * Holds two titled lists of notification items, recent and pinned, each item having a label, a URL
 * and an item id. The constructor sets both titles to empty strings and both lists to empty lists,
 * so a view can render either section with nothing in it.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class WorkspaceNotificationsModel : BaseModel
    {
        public class Item
        {
            public string Label { get; set; }
            public string Url { get; set; }
            public int    ItemId { get; set; }
        }

        public string        RecentTitle { get; set; }
        public List<Item>    RecentItems { get; set; }

        public string        PinnedTitle { get; set; }
        public List<Item>    PinnedItems { get; set; }

        public WorkspaceNotificationsModel()
        {
            RecentItems = new List<Item>();
            RecentTitle = string.Empty;

            PinnedItems = new List<Item>();
            PinnedTitle = string.Empty;
        }
    }
}
