/*
 * Holds the criteria of an issue search. Most id lists are kept as pipe-delimited strings, and the
 * Get methods turn them into lists through the SplitEntries helpers, each with its own default for
 * missing entries. A private integer NF, written by Json.NET under the name "NF", records which
 * criteria are negated; each ...Not property reads or flips one bit of it. The default constructor
 * gives every string empty text and every list a new empty list. The copy constructor builds on
 * that, and the static Create methods start from a blank filter and write single ids followed by a
 * pipe. The derived Not, WatchedBy, ReportedByUserId, ProjectsIn and CustomFields properties are
 * marked JsonIgnore and IgnoreDataMember, so the serialized filter carries the underlying strings,
 * lists and NF.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Saved issue search. Most criteria are pipe-delimited id strings that the Get methods parse,
    /// and the NF bit mask says which criteria are negated.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(IssuesFilter))]
    public class IssuesFilter : BaseEntity
    {
        /// <summary>
        /// Copy constructor. It runs the default constructor first, so a null source yields a
        /// default filter. The string and Pair lists are shared with the source, except ReportedBy,
        /// Watchers and ProjectsIn, which are copied. UserId, SavedFromReports and
        /// TransformedFilter are not copied.
        /// </summary>
        public IssuesFilter(IssuesFilter filter)
            : this()
        {
            if (filter == null) return;

            // Strings are immutable, so giving both filters the same text is enough. Setting a
            // string property later on either filter does not change the other.
            this.Title = filter.Title;
            this.Description = filter.Description;
            this.Comments = filter.Comments;
            this.SearchKeywords = filter.SearchKeywords;
            this.IncludeClosed = filter.IncludeClosed;
            this.SystemFilter = filter.SystemFilter;
            this.SortField = filter.SortField;
            this.SortOrder = filter.SortOrder;
            // Projects keeps its pipe-delimited form, so GetProjects and GetProjectLabels on the
            // copy parse exactly the same text as on the source.
            this.Projects = filter.Projects;
            this.Components = filter.Components;
            this.Versions = filter.Versions;
            this.AffectedVersions = filter.AffectedVersions;
            this.Resources = filter.Resources;
            this.Types = filter.Types;
            this.Organizations = filter.Organizations;
            this.Priorities = filter.Priorities;
            this.Severities = filter.Severities;
            this.Statuses = filter.Statuses;
            this.Resolutions = filter.Resolutions;
            this.CreatedAfter = filter.CreatedAfter;
            this.CreatedBefore = filter.CreatedBefore;

            this.FilterName = filter.FilterName;
            this.Issues = filter.Issues;
            this.SearchKeywords = filter.SearchKeywords;

            this.RevisedAfter = filter.RevisedAfter;
            this.RevisedBefore = filter.RevisedBefore;

            this.InitialStartDate = filter.InitialStartDate;
            this.FinalStartDate = filter.FinalStartDate;

            this.InitialDueDate = filter.InitialDueDate;
            this.FinalDueDate = filter.FinalDueDate;

            this.InitialClosedDate = filter.InitialClosedDate;
            this.FinalClosedDate = filter.FinalClosedDate;

            this.InitialResolvedDate = filter.InitialResolvedDate;
            this.FinalResolvedDate = filter.FinalResolvedDate;

            this.TestFilter = filter.TestFilter;

            this.CustomFieldsAcrossTemplates = filter.CustomFieldsAcrossTemplates;

            // Throws if the source's ReportedBy or Watchers is null.
            this.ReportedBy = new List<int>(filter.ReportedBy);
            this.Watchers = new List<int>(filter.Watchers);
            // EmailWatchers is a string, so GetEmailWatchers on the copy works on its own text,
            // independent of the Watchers list that was given a fresh copy just above.
            this.EmailWatchers = filter.EmailWatchers;

            this.GroupDependencies = filter.GroupDependencies;
            this.GroupDependenciesOpen = filter.GroupDependenciesOpen;

            this.ShowSequenced = filter.ShowSequenced;
            this.SequencedOpen = filter.SequencedOpen;

            this.ShowSLA = filter.ShowSLA;

            this.TimeLoggedBy = filter.TimeLoggedBy;
            this.TimeLoggedBefore = filter.TimeLoggedBefore;
            this.TimeLoggedAfter = filter.TimeLoggedAfter;
            this.TimeTypes = filter.TimeTypes;
            this.AsOf = filter.AsOf;
            this.SavedCustomFieldValues = filter.SavedCustomFieldValues;
            this.MaxItemsToReturn = filter.MaxItemsToReturn;
            this.Created = filter.Created;
            this.Revised = filter.Revised;
            this.Tranformed = filter.Tranformed;
            this.TypesByProject = filter.TypesByProject;
            // ViewOwnProjects and ViewOrganizationProjects are List<int> assigned by reference.
            // Adding a project id to either list on the copy also changes the source's list.
            this.ViewOwnProjects = filter.ViewOwnProjects;
            this.ViewOrganizationProjects = filter.ViewOrganizationProjects;
            this.Source = filter.Source;
            this.SourceType = filter.SourceType;
            this.Repeat = filter.Repeat;
            this.DisplayMode = filter.DisplayMode;
            // SavedFromProjectId is copied but UserId is not, so the copy keeps the project it was
            // saved from while its UserId reads 0 until it is set.
            this.SavedFromProjectId = filter.SavedFromProjectId;
            this.PointsFrom = filter.PointsFrom;
            this.PointsTo = filter.PointsTo;
            this.Visibility = filter.Visibility;
            this.SLAStatus = filter.SLAStatus;            
            this.SLAItems = filter.SLAItems;
            // The three SLA settings are copied individually; they have no bit in NF, so copying
            // NF below does not cover them.
            this.OnlySLAItems = filter.OnlySLAItems;
            // Copying NF carries over every "Not" flag at once.
            this.NF = filter.NF;
            // ProjectsIn has a private setter, so it is only copied when present. Otherwise it
            // keeps the empty list from this().
            if (filter.ProjectsIn != null)
            {
                this.ProjectsIn = new List<int>(filter.ProjectsIn);
            }
        }

        /// <summary>
        /// NF is not set here, so it starts at 0 and no criterion is negated on a new filter. Every
        /// string starts empty and every list is a new empty list, so the Get methods and the
        /// WatchedBy and ReportedByUserId properties work on a fresh filter without null checks.
        /// </summary>
        public IssuesFilter()
        {
            // Default sort is by DateRevised with sort order "2".
            SortField = "DateRevised";
            SortOrder = "2";
            Projects = string.Empty;
            Components = string.Empty;
            Versions = string.Empty;
            AffectedVersions = string.Empty;
            Resources = string.Empty;
            Types = string.Empty;
            Organizations = string.Empty;
            Priorities = string.Empty;
            Severities = string.Empty;
            Statuses = string.Empty;
            Resolutions = string.Empty;
            CreatedAfter = string.Empty;
            CreatedBefore = string.Empty;

            // Save the filter name here so it does not need to be JOINED against the database
            FilterName = string.Empty;
            // Issues must start as text rather than null, because GetIssues calls Replace on it
            // directly.
            Issues = string.Empty;
            Title = string.Empty;
            Description = string.Empty;
            Comments = string.Empty;
            SearchKeywords = string.Empty;

            RevisedAfter = string.Empty;
            RevisedBefore = string.Empty;

            InitialStartDate = string.Empty;
            FinalStartDate = string.Empty;

            InitialDueDate = string.Empty;
            FinalDueDate = string.Empty;

            InitialClosedDate = string.Empty;
            FinalClosedDate = string.Empty;

            InitialResolvedDate = string.Empty;
            FinalResolvedDate = string.Empty;

            TestFilter = string.Empty;

            // Starting with an empty list makes HasCustomFields false on a new filter.
            CustomFieldsAcrossTemplates = new List<Pair<string, string>>();

            TimeLoggedBy = string.Empty;
            TimeLoggedBefore = string.Empty;
            TimeLoggedAfter = string.Empty;
            TimeTypes = string.Empty; ;
            AsOf = string.Empty;
            // ReportedBy and Watchers need to be real lists. ReportedByUserId and WatchedBy read
            // Count and call Add on them, and the copy constructor builds new lists from them.
            ReportedBy = new List<int>();
            Watchers = new List<int>();
            EmailWatchers = string.Empty;
            SavedCustomFieldValues = string.Empty;
            MaxItemsToReturn = null;
            Created = DateTime.MinValue;
            Revised = DateTime.MinValue;
            TypesByProject = new List<Pair<int, string>>();
            ViewOwnProjects = new List<int>();
            ViewOrganizationProjects = new List<int>();
            Source = string.Empty;
            SourceType = null;
            // Table is the first member of GridDisplayMode and so also its default value; setting
            // it here makes that starting mode explicit.
            DisplayMode = GridDisplayMode.Table;
            Repeat = string.Empty;
            PointsFrom = null;
            PointsTo = null;
            Visibility = string.Empty;
            SLAStatus = string.Empty;
            SLAItems = false;
            OnlySLAItems = false;
            // ProjectsIn can be set only inside this class. This empty list is what a new filter
            // holds unless the copy constructor replaces it with a copy of the source's list.
            ProjectsIn = new List<int>();
        }

        // __NF__ means "NOT FILTER"
        #region NOT Filters
        [JsonProperty("NF")]
        private int NF { get; set; }

        /// <summary>
        /// Each "Not" property sets or clears only its own bit and leaves the other flags
        /// unchanged.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public bool ProjectsNot
        {
            // Masks NF with the Project bit (value 1) and compares the result with that bit.
            // Example: NF = 5 (binary 101) has bit 1 set, so ProjectsNot is true, while TypesNot
            // (value 2) is false because 5 & 2 = 0.
            get { return (NF & (int)NotFilter.Project) == (int)NotFilter.Project; }
            set
            {
                if (value)
                {
                    // OR sets the Project bit without touching the other bits. Example: NF = 4
                    // becomes 5.
                    NF |= (int)NotFilter.Project;
                }
                else
                {
                    // AND with the complement clears only the Project bit. Example: NF = 5 becomes
                    // 4. Clearing a bit that is already clear leaves NF as it was.
                    NF &= ~(int)NotFilter.Project;
                }
            }
        }

        /// <summary>
        /// Each member is a distinct single bit, so any mix of negated criteria packs into one int.
        /// The fourteen members use bits 0 through 13.
        /// </summary>
        private enum NotFilter
        {
            /// <summary>
            /// These bit positions are stored in saved filters through NF. Renumbering them changes
            /// how existing filters read.
            /// </summary>
            Project = 1,
            Type = 1 << 1,
            Priority = 1 << 2,
            Severity = 1 << 3,
            Status = 1 << 4,
            Resolution = 1 << 5,
            Version = 1 << 6,
            Component = 1 << 7,
            TimeType = 1 << 8,
            Resouce = 1 << 9,
            ReportedBy = 1 << 10,
            Visibility = 1 << 11,
            AffectedVersion = 1 << 12,
            /// <summary>
            /// Organization is 1 &lt;&lt; 13 = 8192. With all fourteen flags set, NF would hold
            /// 16383.
            /// </summary>
            Organization = 1 << 13,

        }
        #endregion

        /// <summary>
        /// Copied by the copy constructor, unlike TransformedFilter further down.
        /// </summary>
        public bool Tranformed { get; set; }

        public string FilterName {get; set;}

        /// <summary>
        /// Filled by the Create factory methods. The copy constructor does not carry it, so a
        /// copied filter has UserId 0.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// CreateProjectFilter sets this even when projectId is 0. CreateVersionFilter and
        /// CreateComponentFilter leave it null.
        /// </summary>
        public int? SavedFromProjectId { get; set; }

        // null means no filter, otherwise
        // filters the IssuesView between these two values
        public int? PointsFrom { get; set; }
        public int? PointsTo { get; set; }

        /// <summary>
        /// Pipe-delimited project ids that may also contain "L_"-prefixed label entries.
        /// GetProjects and GetProjectLabels both parse this same string.
        /// </summary>
        public string Projects { get; set; }

        /// <summary>
        /// Marked to be left out of JSON and data contracts, so its contents are not written when
        /// the filter is serialized.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public List<int> ProjectsIn { get; private set; }

        public List<int> GetProjects()
        {
            // Missing entries default to 0 for projects, types, organizations, priorities,
            // severities, statuses, resolutions, time types and visibility. They default to -1 for
            // components, versions, affected versions, resources, time-logged-by and SLA status.
            return SplitEntries(Projects, 0);
        }

        /// <summary>
        /// Collects the numbers of "L_"-prefixed entries in Projects and skips plain ids. Example:
        /// "0|L_5|12|L_7" becomes "|0|L_5|12|L_7", the "|0|" is removed, and the result is [5, 7].
        /// </summary>
        public List<int> GetProjectLabels()
        {
            // Works on a local variable so that the rewriting below leaves the Projects property
            // itself unchanged.
            var val = Projects;
            // A null Projects gives an empty list instead of a null reference error in the string
            // calls below.
            if (val == null)
            {
                return new List<int>();
            }
            // A leading "0|" gets a pipe in front so the "|0|" removal below also catches it.
            if (val.IndexOf("0|") == 0)
            {
                val = string.Format("|{0}", val);
            }
            else if (val == "0")
            {
                // A lone "0" holds no label entries, so the method returns early. Without this
                // check, the value would split into a single "0" entry, which the "L_" test would
                // skip anyway.
                return new List<int>();
            }
            // Replacing "|0|" removes zero entries that have a pipe on both sides. Example:
            // "|0|L_5" becomes "L_5". A trailing "|0" with nothing after it stays, and the loop
            // then skips it because it lacks "L_".
            val = val.Trim().Replace("|0|", string.Empty);
            // Splitting on '|' can yield empty strings, for instance from the pipe added in front
            // above, and the Length check in the loop passes over them.
            var values = val.Split('|');
            var results = new List<int>(values.Length);
            foreach (var nextValue in values)
            {
                // Only the text after "L_" is converted with ToInt.
                if (nextValue.Length > 0 && nextValue.StartsWith("L_", StringComparison.InvariantCulture))
                {
                    // Example: "L_7" gives the substring "7" and the number 7, which is added in
                    // the order the entries appear.
                    var numValue = nextValue.Substring(2).ToInt();
                    results.Add(numValue);
                }
            }

            return results;
        }

        /// <summary>
        /// Issue ids as entered. GetIssues accepts commas, spaces and pipes as separators.
        /// </summary>
        public string Issues { get; set; }

        public List<int> GetIssues()
        {
            // Issues may be separated by commas, spaces or pipes. Example: "12, 34" becomes
            // "12||34" before splitting. Throws if Issues is null.
            return SplitEntries(Issues.Replace(',', '|').Replace(' ', '|'), 0);
        }

        /// <summary>
        /// Uses bit 7 (value 128) of NF.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public bool ComponentsNot
        {
            get { return (NF & (int)NotFilter.Component) == (int)NotFilter.Component; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Component;
                }
                else
                {
                    NF &= ~(int)NotFilter.Component;
                }
            }
        }

        /// <summary>
        /// Pipe-delimited component ids. CreateComponentFilter writes one id with a trailing pipe,
        /// such as "4|".
        /// </summary>
        public string Components { get; set; }

        public List<int> GetComponents()
        {
            return SplitEntries(Components, -1);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool VersionsNot
        {
            // Uses bit 6 (value 64) of NF.
            get { return (NF & (int)NotFilter.Version) == (int)NotFilter.Version; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Version;
                }
                else
                {
                    NF &= ~(int)NotFilter.Version;
                }
            }
        }

        /// <summary>
        /// CreateVersionFilter writes a single version id here with a trailing pipe, such as "11|".
        /// </summary>
        public string Versions { get; set; }

        public List<int> GetVersions()
        {
            return SplitEntries(Versions, -1);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool AffectedVersionsNot
        {
            // Uses bit 12 (value 4096). It is separate from VersionsNot (bit 6), so negating
            // affected versions does not negate versions, and the reverse holds too.
            get { return (NF & (int)NotFilter.AffectedVersion) == (int)NotFilter.AffectedVersion; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.AffectedVersion;
                }
                else
                {
                    NF &= ~(int)NotFilter.AffectedVersion;
                }
            }
        }

        public string AffectedVersions { get; set; }

        public List<int> GetAffectedVersions()
        {
            return SplitEntries(AffectedVersions, -1);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool ResourcesNot
        {
            // Uses the Resouce bit, bit 9 (value 512).
            get { return (NF & (int)NotFilter.Resouce) == (int)NotFilter.Resouce; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Resouce;
                }
                else
                {
                    NF &= ~(int)NotFilter.Resouce;
                }
            }
        }
        public string Resources { get; set; }

        public List<int> GetResources()
        {
            return SplitEntries(Resources, -1);
        }

        //  Note: The Per Project Types list is only used to allow the user to know which project an issue belongs to 
        //  so they can switch the their Types filter (which is a flat list of issue type id's) 
        //  to a per project by-issue type basis.
        
        //  Because of that all we need to do to set the Per Project List is to set it equal to the input, and on Get
        //  we can just return the internal list.
        
        //  Remark: This list can end up containing Types that are not in the Types filter,
        //  however it will always end up containing all issue types in the filter.
        public List<Pair<int, string>> TypesByProject { get; set; }
        
        /// <summary>
        /// Uses bit 1 (value 2) of NF.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public bool TypesNot
        {
            get { return (NF & (int)NotFilter.Type) == (int)NotFilter.Type; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Type;
                }
                else
                {
                    NF &= ~(int)NotFilter.Type;
                }
            }
        }

        public string Types { get; set; }

        public List<int> GetTypes()
        {
            return SplitEntries(Types, 0);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool OrganizationsNot
        {
            // Uses bit 13 (value 8192), the highest bit of NotFilter.
            get { return (NF & (int)NotFilter.Organization) == (int)NotFilter.Organization; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Organization;
                }
                else
                {
                    NF &= ~(int)NotFilter.Organization;
                }
            }
        }

        public string Organizations { get; set; }

        public List<int> GetOrganizations()
        {
            return SplitEntries(Organizations, 0);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool PrioritiesNot
        {
            // Uses bit 2 (value 4) of NF.
            get { return (NF & (int)NotFilter.Priority) == (int)NotFilter.Priority; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Priority;
                }
                else
                {
                    NF &= ~(int)NotFilter.Priority;
                }
            }
        }

        public string Priorities { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool SeveritiesNot
        {
            // Uses bit 3 (value 8) of NF.
            get { return (NF & (int)NotFilter.Severity) == (int)NotFilter.Severity; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Severity;
                }
                else
                {
                    NF &= ~(int)NotFilter.Severity;
                }
            }
        }

        public string Severities { get; set; }

        public List<int> GetPriorities()
        {
            return SplitEntries(Priorities, 0);
        }

        public List<int> GetSeverities()
        {
            return SplitEntries(Severities, 0);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool StatusesNot
        {
            // Uses bit 4 (value 16) of NF.
            get { return (NF & (int)NotFilter.Status) == (int)NotFilter.Status; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Status;
                }
                else
                {
                    NF &= ~(int)NotFilter.Status;
                }
            }
        }

        public string Statuses { get; set; }

        public List<int> GetStatuses()
        {
            return SplitEntries(Statuses, 0);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool ResolutionsNot
        {
            // Uses bit 5 (value 32) of NF.
            get { return (NF & (int)NotFilter.Resolution) == (int)NotFilter.Resolution; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Resolution;
                }
                else
                {
                    NF &= ~(int)NotFilter.Resolution;
                }
            }
        }

        public string Resolutions { get; set; }

        public List<int> GetResolutions()
        {
            return SplitEntries(Resolutions, 0);
        }

        /// <summary>
        /// Pipe-delimited user ids. NotFilter has no member for this criterion, so it cannot be
        /// negated through NF.
        /// </summary>
        public string TimeLoggedBy { get; set; }

        public List<int> GetTimeLoggedBy()
        {
            return SplitEntries(TimeLoggedBy, -1);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool TimeTypesNot
        {
            // Uses bit 8 (value 256) of NF.
            get { return (NF & (int)NotFilter.TimeType) == (int)NotFilter.TimeType; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.TimeType;
                }
                else
                {
                    NF &= ~(int)NotFilter.TimeType;
                }
            }
        }

        public string TimeTypes { get; set; }

        public List<int> GetTimeTypes()
        {
            return SplitEntries(TimeTypes, 0);
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool VisibilityNot
        {
            // Uses bit 11 (value 2048) of NF.
            get { return (NF & (int)NotFilter.Visibility) == (int)NotFilter.Visibility; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.Visibility;
                }
                else
                {
                    NF &= ~(int)NotFilter.Visibility;
                }
            }
        }

        public string Visibility { get; set; }

        public List<int> GetVisibility()
        {
            return SplitEntries(Visibility, 0);
        }

        public bool SLAItems { get; set; }

        /// <summary>
        /// Pipe-delimited SLA status ids. Like TimeLoggedBy, this criterion has no bit in
        /// NotFilter.
        /// </summary>
        public string SLAStatus { get; set; }

        public bool OnlySLAItems { get; set; }

        public List<int> GetSLAStatus()
        {
            return SplitEntries(SLAStatus, -1);
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Comments { get; set; }

        public string SearchKeywords { get; set; }

        public bool IncludeClosed { get; set; }

        /// <summary>
        /// The enum's zero member is NoType, so an unset SystemFilter reads as NoType. That is also
        /// the value CreateBlankFilter sets explicitly.
        /// </summary>
        public SystemFilterTypes SystemFilter { get; set; }

        /// <summary>
        /// May hold several pipe-delimited field names. GetSortFields and GetSortOrders split this
        /// string and SortOrder with the same helper.
        /// </summary>
        public string SortField { get; set; }

        public string SortOrder { get; set; }

        // if true, tasks are grouped in the order by their dependencies.
        public bool GroupDependencies { get; set; }
        public bool GroupDependenciesOpen { get; set; }

        public bool SequencedOpen { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public int WatchedBy
        {
            // Returns the first watcher, or 0 when the list is empty. Example: Watchers [7, 9]
            // gives 7.
            get
            {
                if (Watchers.Count == 0)
                {
                    return 0;
                }
                return Watchers[0];
            }

            // Setting appends instead of replacing. Example: setting 3 when Watchers is [7] gives
            // [7, 3], and WatchedBy still reads 7.
            set
            {
                Watchers.Add(value);
            }
        }

        // list of user ids that are watching an issue
        public List<int> Watchers { get; set; }

        // List of watcher emails that are watching an issue and do not have user accounts.
        public string EmailWatchers { get; set; }

        /// <summary>
        /// Unlike the id getters, this splits on ';' directly rather than through SplitEntries, so
        /// no default value applies and a null EmailWatchers throws.
        /// </summary>
        public List<string> GetEmailWatchers()
        {
            // Semicolon-separated addresses with empty entries dropped. Example: "a;;b;" gives two
            // entries.
            return EmailWatchers.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public bool ShowSequenced { get; set; }

        public bool ShowSLA { get; set; }

        public int? MaxItemsToReturn { get; set; }

        /// <summary>
        /// Date bounds are kept as strings, not DateTime values, and start as empty strings in both
        /// constructors.
        /// </summary>
        public string CreatedBefore { get; set; }
        public string CreatedAfter { get; set; }

        public string RevisedBefore { get; set; }
        public string RevisedAfter { get; set; }

        public string InitialStartDate { get; set; }
        public string FinalStartDate { get; set; }

        public string InitialDueDate { get; set; }
        public string FinalDueDate { get; set; }

        public string InitialClosedDate { get; set; }
        public string FinalClosedDate { get; set; }

        public string InitialResolvedDate { get; set; }
        public string FinalResolvedDate { get; set; }

        public string TimeLoggedBefore { get; set; }
        public string TimeLoggedAfter { get; set; }

        public string AsOf { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public int ReportedByUserId
        {
            // Returns the first entry of ReportedBy, or 0 when the list is empty.
            get
            {
                if (ReportedBy.Count == 0)
                {
                    return 0;
                }
                return ReportedBy[0];
            }

            // Setting appends to ReportedBy. Example: setting 5 when the list is [2] gives [2, 5],
            // while the getter still returns 2.
            set
            {
                ReportedBy.Add(value);
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool ReportedByNot
        {
            // Uses bit 10 (value 1024) of NF.
            get { return (NF & (int)NotFilter.ReportedBy) == (int)NotFilter.ReportedBy; }
            set
            {
                if (value)
                {
                    NF |= (int)NotFilter.ReportedBy;
                }
                else
                {
                    NF &= ~(int)NotFilter.ReportedBy;
                }
            }
        }

        /// <summary>
        /// The copy constructor gives each copy its own ReportedBy list, so appending through
        /// ReportedByUserId on a copy leaves the source's list alone.
        /// </summary>
        public List<int> ReportedBy { get; set; }

        // Pair is <Field Id, Field Value>
        [Obsolete("CustomFields is deprecated, please use CustomFieldsAcrossTemplates instead.", true)]
        [JsonIgnore]
        [IgnoreDataMember]
        public List<Pair<int, string>> CustomFields
        {
            // Builds a new list on every read from CustomFieldsAcrossTemplates, keeping the text
            // before the first '|' of each key as the field id. Example: key "12|15" with value
            // "x" becomes (12, "x"). Because the property is marked Obsolete as an error, code
            // that refers to it does not compile.
            get
            {
                var tempList = new List<Pair<int, string>>(CustomFieldsAcrossTemplates.Count);

                foreach (Pair<string, string> item in CustomFieldsAcrossTemplates)
                {
                    // IndexOf returns -1 when the key has no pipe; the whole key is then
                    // converted, so key "8" gives 8.
                    int chopAtIndex = item.Key.IndexOf('|');
                    int keyAsNumber = (item.Key.Substring(0, (chopAtIndex == -1) ? item.Key.Length : chopAtIndex)).ToInt();
                    tempList.Add(new Pair<int, string>(keyAsNumber, item.Value));
                }

                return tempList;
            }

            // The setter replaces the whole CustomFieldsAcrossTemplates list.
            set
            {
                // Value.Count is read first, so setting null throws. Example: (12, "x") becomes
                // ("12", "x"), which means keys written through this setter never contain a pipe.
                var customFields = new List<Pair<string, string>>(value.Count);

                foreach (var item in value)
                {
                    customFields.Add(new Pair<string, string>(item.Key.ToString(), item.Value));
                }

                CustomFieldsAcrossTemplates = customFields;
            }
        }

        // Pair is <Field Id(s), Field Value(s)>
        public List<Pair<string, string>> CustomFieldsAcrossTemplates { get; set; }
        
        /// <summary>
        /// Not carried over by the copy constructor, so a copy reads false.
        /// </summary>
        public bool SavedFromReports { get; set; }

        public string SavedCustomFieldValues { get; set; }

        /// <summary>
        /// Pipe-delimited entries that GetTestFilter returns as strings rather than ints.
        /// </summary>
        public string TestFilter { get; set; }

        public List<string> GetTestFilter()
        {
            // Test filter entries default to "-1".
            return SplitEntries(TestFilter, "-1");
        }

        /// <summary>
        /// Entries are returned as strings, with an empty string standing in for missing entries.
        /// </summary>
        public List<string> GetSortFields()
        {
            return SplitEntries(SortField, string.Empty);
        }

        /// <summary>
        /// Entries are parsed as ints, with 0 standing in for missing entries.
        /// </summary>
        public List<int> GetSortOrders()
        {
            return SplitEntries(SortOrder, 0);
        }

        public string Source { get; set; }
        public string Repeat { get; set; }

        /// <summary>
        /// Nullable; both constructors leave it null unless the source filter has a value.
        /// </summary>
        public IssueOriginatorType? SourceType { get; set; }

        /// <summary>
        /// Table is 0, SplitViewItem is 1 and Issues is 2. A new filter starts as Table.
        /// </summary>
        public enum GridDisplayMode { Table, SplitViewItem, Issues }
        public GridDisplayMode DisplayMode { get; set; }

        // Helper to split a delimited string of values into a List<int>.
        private List<int> SplitEntries(string source, int defaultValue)
        {
            // The type of defaultValue picks the overload. Passing 0 or -1 yields List<int>, while
            // passing "-1" or string.Empty yields List<string>. Both overloads pass the work to
            // the SplitEntries string extension.
            return source.SplitEntries(defaultValue);
        }

        // Helper to split a delimited string of values into a List<string>.
        private List<string> SplitEntries(string source, string defaultValue)
        {
            return source.SplitEntries(defaultValue);
        }

        /// <summary>
        /// Same as the default constructor except SystemFilter is set explicitly to NoType.
        /// </summary>
        private static IssuesFilter CreateBlankFilter()
        {
            // The object initializer runs after the default constructor. Properties not listed
            // here keep the constructor's values, such as SortField "DateRevised" and the new
            // empty lists.
            return new IssuesFilter
            {
                Resources = String.Empty,
                Components = String.Empty,
                IncludeClosed = false,
                Priorities = String.Empty,
                Severities = String.Empty,
                Resolutions = String.Empty,
                Statuses = String.Empty,
                Types = String.Empty,
                Title = String.Empty,
                Description = String.Empty,
                Comments = String.Empty,
                SearchKeywords = String.Empty,
                SystemFilter = SystemFilterTypes.NoType,
                Versions = String.Empty,
                Issues = string.Empty,
                ReportedBy = new List<int>(),
                Watchers = new List<int>(),
                EmailWatchers = string.Empty,
                CreatedAfter = String.Empty,
                CreatedBefore = String.Empty,
                RevisedAfter = string.Empty,
                RevisedBefore = string.Empty
                ,
                SortOrder = "2"
                ,
                InitialStartDate = string.Empty,
                InitialDueDate = string.Empty,
                InitialClosedDate = string.Empty,
                InitialResolvedDate = string.Empty,
                FinalStartDate = string.Empty,
                FinalDueDate = string.Empty,
                FinalClosedDate = string.Empty,
                FinalResolvedDate = string.Empty
            };
        }

        /// <summary>
        /// Checks for null because CustomFieldsAcrossTemplates has a public setter and can be given
        /// null.
        /// </summary>
        public bool HasCustomFields { get { return CustomFieldsAcrossTemplates != null && CustomFieldsAcrossTemplates.Count > 0; } }

        public static IssuesFilter CreateProjectFilter(int userId, int projectId)
        {
            IssuesFilter filter = CreateBlankFilter();
            // A projectId of 0 leaves Projects empty but is still recorded in SavedFromProjectId.
            if (projectId != 0)
            {
                // Single ids are written with a trailing pipe. Example: project 8 gives "8|".
                filter.Projects = String.Format("{0}|", projectId);
            }
            filter.UserId = userId;
            // Unlike the version and component factories, this one records the project in
            // SavedFromProjectId.
            filter.SavedFromProjectId = projectId;
            return filter;
        }

        public static IssuesFilter CreateVersionFilter(int userId, int projectId, int versionId)
        {
            IssuesFilter filter = CreateBlankFilter();
            // Project 0 is written as "0|" here, unlike CreateProjectFilter, which leaves Projects
            // empty for 0. Example: project 3 with version 11 gives Projects "3|" and Versions
            // "11|".
            filter.Projects = String.Format("{0}|", projectId);
            filter.UserId = userId;
            filter.Versions = String.Format("{0}|", versionId);
            return filter;
        }

        public static IssuesFilter CreateComponentFilter(int userId, int projectId, int compId)
        {
            // Same shape as CreateVersionFilter but fills Components. Example: project 3 with
            // component 4 gives "3|" and "4|", and SavedFromProjectId stays null.
            IssuesFilter filter = CreateBlankFilter();
            filter.Projects = String.Format("{0}|", projectId);
            filter.UserId = userId;
            filter.Components = String.Format("{0}|", compId);
            return filter;
        }

        /// <summary>
        /// Joins ids with '|'. Example: [3, 9] gives "3|9".
        /// </summary>
        public static string CreateFilterList(IEnumerable<int> ids)
        {
            // Unlike the Create factories, this adds no trailing pipe after the last id.
            return ids.ToDelimited("|");
        }

        /// <summary>
        /// Any filter is accepted for create and edit.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }

        #region Transformed filter
        /// <summary>
        /// Kept out of JSON and data contracts and not copied by the copy constructor, so a
        /// serialized or copied filter does not carry it.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public IssuesFilter TransformedFilter { get; set; }
        /// <summary>
        /// Written to JSON and data contracts, unlike ViewOrganizationProjects. The copy
        /// constructor shares this list with the source.
        /// </summary>
        public List<int> ViewOwnProjects { get; set; }
        /// <summary>
        /// Unlike ViewOwnProjects just above, this list is excluded from JSON and data contracts.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public List<int> ViewOrganizationProjects { get; set; }
        #endregion

        /// <summary>
        /// These numeric values can be stored in saved filters, and 1 and 2 are not used.
        /// </summary>
        public enum SystemFilterTypes
        {
            /// <summary>
            /// NoType is 0, so it is the value of a SystemFilter that has not been set.
            /// </summary>
            NoType = 0,
            LateIssues = 3,
            RecentlyCreatedIssues = 4,
            RecentlyUpdatedIssues = 5,
            DueYesterdayIssues = 6,
            DueTodayIssues = 7,
            DueTomorrowIssues = 8,
            DueNext7DaysIssues = 9,
            DueNext14DaysIssues = 10,
            DueNext30DaysIssues = 11,
            SubmittedByMeIssues = 12,
            ToSynch = 13,
            DueNext7DaysIssuesAfterTomorrow = 14,
            RecentlyClosedIssues = 15,
            AssignedToMeIssues = 16,
            TimeLoggedByMeIssues = 17,
            FollowedByMeIssues = 18,
            ActiveTimers = 19,
            AssignedToMyGroups = 20,
            AssignedToUnassigned = 21,
            ClosedByMe = 22,
            CustomField = 23,
            DueIn2WeekPlus = 24,
            DueIn2Weeks = 25,
            DueInTwoDays = 26,
            Favorites = 27,
            InitialClosedRecently = 28,
            InitialCreatedRecently = 29,
            InitialRevisedRecently = 30,
            LoggedByMe = 31,
            Mine = 32,
            Public = 33,
            ResolvedByMe = 34,
            Simple = 35,
            /// <summary>
            /// Aliases share a number with a main member, so saving an alias stores that member's
            /// number. For example, Watching and Following both store 18, so Watching ==
            /// FollowedByMeIssues is true.
            /// </summary>
            AllThatImWatching = FollowedByMeIssues,
            Assigned = AssignedToMeIssues,
            AssignedTo = AssignedToMeIssues,
            AssignedToMe = AssignedToMeIssues,
            ClearIssues = RecentlyClosedIssues,
            Created = SubmittedByMeIssues,
            CurrentlyWatching = FollowedByMeIssues,
            /// <summary>
            /// Due7Days maps to DueNext7DaysIssuesAfterTomorrow (14), while DueNextWeek and
            /// DueNext7Days map to DueNext7DaysIssues (9).
            /// </summary>
            Due7Days = DueNext7DaysIssuesAfterTomorrow,
            DueNext14Days = DueNext14DaysIssues,
            DueNext30Days = DueNext30DaysIssues,
            DueNext7Days = DueNext7DaysIssues,
            DueNextMonth = DueNext30DaysIssues,
            DueNextWeek = DueNext7DaysIssues,
            DueToday = DueTodayIssues,
            DueTomorrow = DueTomorrowIssues,
            DueYesterday = DueYesterdayIssues,
            Following = FollowedByMeIssues,
            NewIssues = RecentlyCreatedIssues,
            None = NoType,
            /// <summary>
            /// Opened, Created and ParticipatingIn all store 12, the same value as
            /// SubmittedByMeIssues.
            /// </summary>
            Opened = SubmittedByMeIssues,
            Overdue = LateIssues,
            ParticipatingIn = SubmittedByMeIssues,
            RecentIssues = RecentlyCreatedIssues,
            RecentlyClosed = RecentlyClosedIssues,
            RecentlyRevisedIssues = RecentlyUpdatedIssues,
            TimeLogged = TimeLoggedByMeIssues,
            TimeLoggedByMe = TimeLoggedByMeIssues,
            Updated = RecentlyUpdatedIssues,
            Watching = FollowedByMeIssues
        }

        /// <summary>
        /// Numbered 0 to 4 with no gaps; NotTested is 0 and so is the default value.
        /// </summary>
        public enum TestFilterTypes
        {
            NotTested = 0,
            Tested = 1,
            Failed = 2,
            Passed = 3,
            Pending = 4
        }
    }
}
