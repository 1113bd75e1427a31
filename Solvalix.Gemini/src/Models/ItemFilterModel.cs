/*
 * A view model that carries an item filter. It holds option lists for projects, components,
 * versions, resources, types, priorities, severities, statuses and resolutions, and paired From/To
 * text for created, revised, start, due, closed and resolved dates, along with keywords, item ids,
 * sort and paging. The constructor seeds these with empty lists and empty strings, sets a page
 * size and leaves closed items out. FilterLimit is the only member with logic, and it passes the
 * configured limit through. Everything else is plain storage that other code reads and writes.
 */
using System.Collections.Generic;
using System.Net.Mime;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using System.Web.Mvc.Html;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// Holds the item filter settings and option lists for the view; every list and string starts
    /// empty so the view never sees null.
    /// </summary>
    public class ItemFilterModel : BaseIssueModel
    {
        /// <summary>
        /// This runs before model binding or any other code assigns values, so these are only
        /// starting values, and a caller can still set any of them to null.
        /// </summary>
        public ItemFilterModel()
        {
            Projects          = new List<ListItem>();
            Components        = new List<ListItem>();
            Versions          = new List<ListItem>();
            AffectedVersions  = new List<ListItem>();
            Resources         = new List<ListItem>();
            Types             = new List<ListItem>();
            Priorities        = new List<ListItem>();
            Severities        = new List<ListItem>();
            Statuses          = new List<ListItem>();
            Resolutions       = new List<ListItem>();
            // Each date bound is kept as text, not DateTime, so nothing here checks its format or
            // that a From value comes before its To value.
            CreatedFrom       = string.Empty;
            CreatedTo         = string.Empty;
            RevisedFrom       = string.Empty;
            RevisedTo         = string.Empty;
            StartFrom         = string.Empty;
            StartTo           = string.Empty;
            DueFrom           = string.Empty;
            DueTo             = string.Empty;
            ClosedFrom        = string.Empty;
            ClosedTo          = string.Empty;
            Keywords          = string.Empty;
            ItemIds           = string.Empty;
            ReportedBy        = string.Empty;
            ResolvedFrom      = string.Empty;
            ResolvedTo        = string.Empty;
            StandardFilter    = string.Empty;
            // Sixteen is only the starting capacity; the list begins empty.
            StandardFilterValue = new List<SelectListItem>(16);
            // Closed items are left out by default, and GroupDependencies and ShowSequenced are
            // not set here, so they also start false.
            IncludeClosedItems= false;
            Sort              = string.Empty;
            // A fresh list per instance, so custom field filters added to one model are not shared
            // with another.
            CustomFields = new List<CustomFieldFilterModel>();
            // Defaults to 50 items per page until something else sets it.
            PageSize          = 50;
        }

        public List<ListItem> Projects          { get; set; }
        public List<ListItem> Components        { get; set; }
        public List<ListItem> Versions          { get; set; }
        public List<ListItem> AffectedVersions  { get; set; }
        public List<ListItem> Resources         { get; set; }
        public List<ListItem> Types             { get; set; }
        public List<ListItem> Priorities        { get; set; }
        public List<ListItem> Severities        { get; set; }
        public List<ListItem> Statuses          { get; set; }
        public List<ListItem> Resolutions       { get; set; }
        public string         CreatedFrom       { get; set; }
        public string         CreatedTo         { get; set; }
        public string         RevisedFrom       { get; set; }
        public string         RevisedTo         { get; set; }
        public string         StartFrom         { get; set; }
        public string         StartTo           { get; set; }
        public string         DueFrom           { get; set; }
        public string         DueTo             { get; set; }
        public string         ClosedFrom        { get; set; }
        public string         ClosedTo          { get; set; }
        public string         ResolvedFrom      { get; set; }
        public string         ResolvedTo        { get; set; }
        public string         Keywords          { get; set; }
        public string         ItemIds           { get; set; }
        public string         ReportedBy        { get; set; }
        public string         StandardFilter    { get; set; }
        /// <summary>
        /// Uses the MVC SelectListItem type, while the option lists above use ListItem.
        /// </summary>
        public List<SelectListItem> StandardFilterValue { get; set; }
        public bool           IncludeClosedItems{ get; set; }
        public bool           GroupDependencies { get; set; }
        public bool           ShowSequenced     { get; set; }
        /// <summary>
        /// WatchedBy is not set in the constructor, so unlike the other strings it starts null.
        /// </summary>
        public string         WatchedBy         { get; set; }
        public string         Sort              { get; set; }
        /// <summary>
        /// Read-only, taken from the application config on every read rather than stored with the
        /// model.
        /// </summary>
        public int            FilterLimit
        {
            get { return GeminiApp.Config.FilterLimit; }
        }
        /// <summary>
        /// No range check applies here, so a zero or negative page size is stored as given.
        /// </summary>
        public int            PageSize          { get; set; }
        /// <summary>
        /// A public field, not a property, so model binding and serializers that only look at
        /// properties will skip it.
        /// </summary>
        public List<CustomFieldFilterModel> CustomFields;
    }
}
