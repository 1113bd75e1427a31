/*
 * Holds card content for display: a title, a total, a list of linked items and the card itself.
 * The constructor starts Title empty, Items empty and Card as a new card. Total is set separately
 * and is not tied to Items.Count.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    public class CardDataItem
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Id { get; set; }
    }

    public class CardDataModel
    {
        public string Title { get; set; }
        public int Total { get; set; }
        public List<CardDataItem> Items { get; set; }
        public NavigationCard Card { get; set; }

        public CardDataModel()
        {
            Title = string.Empty;
            Items = new List<CardDataItem>();
            Card = new NavigationCard();
        }
    }
}
