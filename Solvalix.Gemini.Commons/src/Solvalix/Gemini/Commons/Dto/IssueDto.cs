/*
 * Wraps an Issue entity with its project, organization, display strings and related lists so a
 * single object can carry an issue to views and JSON. Most read-only properties read straight
 * through to the Issue held by Entity. The relative-date strings and a creation time are cached in
 * fields whenever Entity is assigned or an instance is copied. Time properties reduce logged and
 * estimated hours and minutes to minute totals, and the IncludingKids variants also add every
 * Hierarchy entry whose HierarchyKey contains this issue's id. SLA output mixes caller-set values
 * (SLA, SLATimeLeftMinutes, the SlaStatusCode override) with fields read from the entity.
 */
namespace Solvalix.Gemini.Commons.Dto
{
    using Solvalix.Foundation.Commons.Dto;
    using Solvalix.Foundation.Commons.Extensions;
    using static Solvalix.Gemini.Commons.Constants;
    using Solvalix.Gemini.Commons.Entity;
    using Solvalix.Gemini.Commons.Entity.SLA;
    using Solvalix.Gemini.Commons.Entity.Security;
    using Solvalix.Gemini.Commons.Utility;
    using Newtonsoft.Json;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Runtime.Serialization;

    /// <summary>
    /// Equality goes through IEquatable to BaseDto.Equals, so two DTOs compare by whatever the base
    /// compares, not by the display fields added here.
    /// </summary>
    public class IssueDto : BaseDto, IEquatable<IssueDto>
    {
        /// <summary>
        /// The four relative strings are filled by SetRelativeDates when Entity is set, so they
        /// describe the time of assignment, not the time they are read.
        /// </summary>
        private string _createdRelative;

        private string _revisedRelative;

        private string _closedRelative;

        private string _resolvedRelative;

        /// <summary>
        /// Holds Entity.Created as of the last Entity assignment or copy; Elapsed and ElapsedTime
        /// use it for issues that have no ClosedDate.
        /// </summary>
        private DateTime _createdUtc;

        /// <summary>
        /// When null, SlaStatusCode falls back to Entity.SLAStatus; any set value, including one
        /// equal to the entity's, wins.
        /// </summary>
        private int? _slaStatusCode;

        public Project Project { get; set; }

        public Organization Organization { get; set; }

        public string Status { get; set; }

        public string StatusImage { get; set; }

        public string Resolution { get; set; }

        public string Priority { get; set; }

        public string PriorityImage { get; set; }

        public string Severity { get; set; }

        public string SeverityImage { get; set; }

        public string FixedInVersion { get; set; }

        public string Type { get; set; }

        public string TypeImage { get; set; }

        public string Reporter { get; set; }

        public string Creator { get; set; }

        public string Reviser { get; set; }

        /// <summary>
        /// Not normalised: 1 hour and 90 minutes on the entity shows as "1h 90m", unlike
        /// TimeLogged.
        /// </summary>
        public string EstimatedEffort => $"{Entity.EstimatedHours}h {Entity.EstimatedMinutes}m";

        public string ComponentNames { get; set; }

        public string ResourceNames { get; set; }

        public string AffectedVersionNumbers { get; set; }

        public string Visibility { get; set; }

        public bool IsClosed { get; set; }

        public bool IsResolved { get; set; }

        public DateTime? AsOf { get; set; }

        /// <summary>
        /// Null when AsOf is null; otherwise a 24-hour timestamp such as "2000-01-31 14:05:09".
        /// </summary>
        public string AsOfString => AsOf?.ToString("yyyy-MM-dd HH:mm:ss");

        public List<IssueCommentDto> Comments { get; set; }

        public List<SourceControlFile> SourceControlFiles { get; set; }

        public List<IssueWatcherDto> Watchers { get; set; }

        public List<IssueResourceDto> Resources { get; set; }

        public List<ComponentDto> Components { get; set; }

        public List<IssueAttachmentDto> Attachments { get; set; }

        public List<IssueTimeTrackingDto> TimeEntries { get; set; }

        public CustomFieldDataDto.CustomFieldDataList CustomFields { get; set; }

        /// <summary>
        /// Local now minus Created, truncated to whole days, so 36 hours counts as 1.
        /// </summary>
        public int Age => DateTime.Now.Subtract(Created).Days;

        /// <summary>
        /// These project properties throw if Project has been set to null.
        /// </summary>
        public string ProjectName => Project.Name;

        public string ProjectCode => Project.Code;

        public string EscapedProjectCode => Project.EscapedCode;

        public int Id => Entity.Id;

        public string Title => Entity.Title;

        public string Description => Entity.Description;

        [JsonIgnore]
        public DateTime CreatedTime => Entity.Created;

        // For sorting
        [JsonIgnore]
        public DateTime CreatedTimestamp => Entity.Created;

        public DateTime Created => Entity.Created;

        public string CreatedString => Entity.Created.GetString();

        public string CreatedRelative => _createdRelative;

        [JsonIgnore]
        public DateTime RevisedTime => Entity.Revised;

        // For sorting
        [JsonIgnore]
        public DateTime RevisedTimestamp => Entity.Revised;

        public DateTime Revised => Entity.Revised;

        public string RevisedString => Entity.Revised.GetString();

        public string RevisedRelative => _revisedRelative;

        public DateTime? DueDate => Entity.DueDate;

        public string DueDateString => Entity.DueDate.GetDateString();

        public DateTime? StartDate => Entity.StartDate;

        public string StartDateString => Entity.StartDate.GetDateString();

        public DateTime? ClosedDate => Entity.ClosedDate;

        public string ClosedDateString => Entity.ClosedDate.GetString();

        public string ClosedDateRelative => _closedRelative;

        public DateTime? ResolvedDate => Entity.ResolvedDate;

        public string ResolvedDateString => Entity.ResolvedDate.GetString();

        public string ResolvedDateRelative => _resolvedRelative;

        public int EstimatedHours => Entity.EstimatedHours;

        public int EstimatedMinutes => Entity.EstimatedMinutes;

        public string HierarchyKey => Entity.HierarchyKey;

        public string OriginatorData => Entity.OriginatorData;

        public int? ParentIssueId => Entity.ParentIssueId;

        public int PercentComplete => Entity.PercentComplete;

        public string Repeated => Entity.Repeated;

        // Time
        public int LoggedHours => Entity.LoggedHours;

        public int LoggedMinutes => Entity.LoggedMinutes;

        public LoggedTimeViewer LoggedTime => new LoggedTimeViewer(LoggedHours, LoggedMinutes);

        public int Votes => Entity.Votes;

        public int Points => Entity.Points;

        public int Sequence { get; set; } // order by

        /// <summary>
        /// Closed issues measure ClosedDate minus Entity.Created; open ones measure UtcNow minus
        /// _createdUtc. Minutes are rounded to the nearest whole value, e.g. created 10:00 and
        /// closed 11:30 gives 90.
        /// </summary>
        public long Elapsed => Entity.ClosedDate != null ? Convert.ToInt64((Entity.ClosedDate.Value - Entity.Created).TotalMinutes) : Convert.ToInt64((DateTime.UtcNow - _createdUtc).TotalMinutes); //Minutes

        public TimeSpan ElapsedTime => Entity.ClosedDate != null ? Entity.ClosedDate.Value - Entity.Created : DateTime.UtcNow - _createdUtc;

        /// <summary>
        /// Strictly greater, so logged time equal to the estimate counts as time left (zero), not
        /// excess.
        /// </summary>
        public bool IsExcessTime => (LoggedHours * 60 + LoggedMinutes) > (EstimatedHours * 60 + EstimatedMinutes);

        /// <summary>
        /// Always returns a non-negative count: the excess when over the estimate, otherwise the
        /// time left. Example: logged 5h 30m against 4h gives 330 - 240 = 90.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public int ExcessTimeOrTimeLeftMinutes
        {
            get
            {
                if (IsExcessTime)
                {
                    var totalLogged = LoggedMinutes + (LoggedHours * 60);
                    var totalEstimated = EstimatedMinutes + (EstimatedHours * 60);

                    var excess = totalLogged - totalEstimated;

                    return excess;
                }
                else
                {
                    var totalLogged = LoggedMinutes + (LoggedHours * 60);
                    var totalEstimated = EstimatedMinutes + (EstimatedHours * 60);

                    var timeLeft = totalEstimated - totalLogged;

                    return timeLeft;
                }
            }
        }

        /// <summary>
        /// Same difference as ExcessTimeOrTimeLeftMinutes split into hours and minutes: 90 minutes
        /// becomes "1h 30m", and an exact match gives "0h 0m".
        /// </summary>
        public string ExcessTimeOrTimeLeft
        {
            get
            {
                if (IsExcessTime)
                {
                    var totalLogged = LoggedMinutes + (LoggedHours * 60);
                    var totalEstimated = EstimatedMinutes + (EstimatedHours * 60);

                    var excess = totalLogged - totalEstimated;

                    return $"{excess / 60}h {excess % 60}m";
                }

                var totalLogged1 = LoggedMinutes + (LoggedHours * 60);
                var totalEstimated1 = EstimatedMinutes + (EstimatedHours * 60);

                var timeLeft = totalEstimated1 - totalLogged1;

                return $"{timeLeft / 60}h {timeLeft % 60}m";
            }
        }

        /// <summary>
        /// Empty unless over the estimate, so exactly one of ExcessTime and RemainingTime is
        /// non-empty.
        /// </summary>
        public string ExcessTime
        {
            get
            {
                if (IsExcessTime)
                {
                    return ExcessTimeOrTimeLeft;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns "0h 0m" when logged equals the estimate, because IsExcessTime is false in that
        /// case.
        /// </summary>
        public string RemainingTime
        {
            get
            {
                if (!IsExcessTime)
                {
                    return ExcessTimeOrTimeLeft;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Normalises minutes into hours: 1h and 75m give 135 minutes, shown as "2h 15m".
        /// </summary>
        public string TimeLogged
        {
            get
            {
                var all = LoggedHours * 60 + LoggedMinutes;

                var h = all / 60;
                var m = all % 60;

                return $"{h}h {m}m";
            }
        }

        /// <summary>
        /// Adds the estimates of every Hierarchy entry whose key contains this id to the issue's
        /// own estimate. Example: 2h 50m plus a child of 1h 20m gives 3 hours and 70 minutes, shown
        /// as "4h 10m".
        /// </summary>
        public string EstimatedIncludingKids
        {
            get
            {
                var key = $"|{Id}|";

                // The pipes around the id stop id 4 from matching a key segment like |14| or |41|.
                // Every Hierarchy value must have a non-null HierarchyKey, or Contains throws.
                var kids = Hierarchy.FindAll(h => h.Value.HierarchyKey.Contains(key));

                var hours = EstimatedHours;
                var mins = EstimatedMinutes;

                foreach (var child in kids)
                {
                    hours += child.Value.EstimatedHours;
                    mins += child.Value.EstimatedMinutes;
                }

                // Whole hours in the summed minutes carry into the hour part; only the remainder
                // is shown as minutes.
                return $"{hours + mins / 60}h {mins % 60}m";
            }
        }

        /// <summary>
        /// Same hierarchy match and carry as EstimatedIncludingKids, applied to logged time instead
        /// of estimates.
        /// </summary>
        public string LoggedIncludingKids
        {
            get
            {
                var key = $"|{Id}|";

                var kids = Hierarchy.FindAll(h => h.Value.HierarchyKey.Contains(key));

                var hours = LoggedHours;
                var mins = LoggedMinutes;

                foreach (var child in kids)
                {
                    hours += child.Value.LoggedHours;
                    mins += child.Value.LoggedMinutes;
                }

                return $"{hours + mins / 60}h {mins % 60}m";
            }
        }

        /// <summary>
        /// Minute totals of the hierarchy sums, kept out of serialisation; e.g. 3 hours and 70
        /// minutes give 250.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public int EstimatedIncludingKidsMinutes
        {
            get
            {
                var key = $"|{Id}|";

                var kids = Hierarchy.FindAll(h => h.Value.HierarchyKey.Contains(key));

                var hours = EstimatedHours;
                var mins = EstimatedMinutes;

                foreach (var child in kids)
                {
                    hours += child.Value.EstimatedHours;
                    mins += child.Value.EstimatedMinutes;
                }

                return hours * 60 + mins;
            }
        }

        [IgnoreDataMember, JsonIgnore]
        public int LoggedIncludingKidsMinutes
        {
            get
            {
                var key = $"|{Id}|";

                var kids = Hierarchy.FindAll(h => h.Value.HierarchyKey.Contains(key));

                var hours = LoggedHours;
                var mins = LoggedMinutes;

                foreach (var child in kids)
                {
                    hours += child.Value.LoggedHours;
                    mins += child.Value.LoggedMinutes;
                }

                return hours * 60 + mins;
            }
        }

        /// <summary>
        /// True only while an SLA is attached and no SLA resolution has been recorded.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public bool IsInSLA => Entity.SLAId != null && Entity.SLAResolution == null;

        public int? SLATimeLeftMinutes { get; set; }

        /// <summary>
        /// Null without SLA; otherwise SLA.Time minus the minutes left, e.g. 240 - 60 = 180, or the
        /// full SLA.Time when no time left is known.
        /// </summary>
        public int? SLATimePassedMinutes => SLA == null ? (int?)null : SLATimeLeftMinutes.HasValue ? SLA.Time - SLATimeLeftMinutes.Value : SLA.Time;

        public SLAData SLA { get; set; }

        /// <summary>
        /// Shows the largest whole unit of the SLA time left, and is empty when the entity has
        /// neither SLA status nor SLA id, or when no minutes are set.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public string SLATimeLeft
        {
            get
            {
                if (Entity.SLAStatus == null && Entity.SLAId == null)
                    return string.Empty;

                if (SLATimeLeftMinutes == null)
                    return string.Empty;

                // Thresholds use the absolute value so overdue (negative) times pick the same
                // unit: -30 gives "-30m", 90 gives "1h", 3000 gives "2d". Integer division
                // truncates toward zero, so -90 gives "-1h".
                if (Math.Abs(SLATimeLeftMinutes.Value) < 60)
                    return $"{SLATimeLeftMinutes.Value}m";
                else if (Math.Abs(SLATimeLeftMinutes.Value) < 1440)
                    return $"{SLATimeLeftMinutes.Value / 60}h";
                else
                    return $"{(SLATimeLeftMinutes.Value / 60) / 24}d";
            }
        }
        [JsonIgnore, IgnoreDataMember]
        public string SLATimeLeftFull { get; set; }

        public List<Pair<int, IssueDto>> Hierarchy { get; set; }

        public List<IssueLinkDto> Links { get; set; }

        public List<IssueAuditDto> History { get; set; }

        [JsonIgnore, IgnoreDataMember]
        public List<IssueAuditDto> ChangeLog { get; set; }

        /// <summary>
        /// Splits CustomFields by ShowInline; both properties throw if CustomFields is null.
        /// </summary>
        public List<CustomFieldDataDto> InlineCustomFields => CustomFields.FindAll(c => c.ShowInline == true);

        public List<CustomFieldDataDto> ContentCustomFields => CustomFields.FindAll(c => c.ShowInline == false);

        /// <summary>
        /// Takes the first comment in list order, so which one counts as last depends on how
        /// Comments was filled. An empty list gives an empty string.
        /// </summary>
        public string LastComment
        {
            get
            {
                if (Comments.Count > 0)
                {
                    return Comments[0].Entity.Comment;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #region UI Helper Properties
        /// <summary>
        /// Project code and issue id joined by a dash, e.g. code "ABC" and id 42 give "ABC-42".
        /// </summary>
        public string IssueKey => $"{Project.Code}-{Entity.Id}";
        #endregion

        /// <summary>
        /// Hides BaseDto.Entity with a typed Issue view and serialises it as "BaseEntity". The
        /// setter dereferences value, so assigning null throws.
        /// </summary>
        [JsonProperty("BaseEntity")]
        public new Issue Entity
        {
            get
            {
                return (Issue)base.Entity;
            }

            set
            {
                base.Entity = value;

                // The base entity is stored before the caches are rebuilt, so the cached strings
                // and _createdUtc always match the Issue just assigned.
                SetRelativeDates(value);

                _createdUtc = value.Created;
            }
        }

        public int? SlaStatusCode
        {
            get
            {
                return _slaStatusCode ?? Entity.SLAStatus;
            }

            set
            {
                _slaStatusCode = value;
            }
        }

        /// <summary>
        /// Copy constructor: the lists are new instances holding the same element objects, so
        /// adding to or removing from a copy leaves the source list intact, but edits to shared
        /// elements show in both. Every list on the source must be non-null, since List&lt;T&gt;
        /// construction throws on a null collection.
        /// </summary>
        public IssueDto(IssueDto issue)
        {
            // Assigns the base entity directly, bypassing the Entity setter, so the cached
            // relative strings and _createdUtc are copied from the source instead of being
            // recomputed.
            base.Entity = issue.Entity;

            CustomFields = new CustomFieldDataDto.CustomFieldDataList(issue.CustomFields.Count);
            CustomFields.AddRange(issue.CustomFields);

            _closedRelative = issue._closedRelative;
            _createdRelative = issue._createdRelative;
            _createdUtc = issue._createdUtc;
            _resolvedRelative = issue._resolvedRelative;
            _revisedRelative = issue._revisedRelative;

            AffectedVersionNumbers = issue.AffectedVersionNumbers;
            Attachments = new List<IssueAttachmentDto>(issue.Attachments);
            ChangeLog = new List<IssueAuditDto>(issue.ChangeLog);
            Comments = new List<IssueCommentDto>(issue.Comments);
            ComponentNames = issue.ComponentNames;
            Components = new List<ComponentDto>(issue.Components);
            Creator = issue.Creator;
            FixedInVersion = issue.FixedInVersion;
            Hierarchy = new List<Pair<int, IssueDto>>(issue.Hierarchy);
            History = new List<IssueAuditDto>(issue.History);
            IsClosed = issue.IsClosed;
            IsResolved = issue.IsResolved;
            Links = new List<IssueLinkDto>(issue.Links);
            Priority = issue.Priority;
            PriorityImage = issue.PriorityImage;
            Project = issue.Project;
            Reporter = issue.Reporter;
            Resolution = issue.Resolution;
            ResourceNames = issue.ResourceNames;
            Resources = new List<IssueResourceDto>(issue.Resources);
            Reviser = issue.Reviser;
            Sequence = issue.Sequence;
            Severity = issue.Severity;
            SeverityImage = issue.SeverityImage;
            SourceControlFiles = new List<SourceControlFile>(issue.SourceControlFiles);
            Status = issue.Status;
            StatusImage = issue.StatusImage;
            TimeEntries = new List<IssueTimeTrackingDto>(issue.TimeEntries);
            Type = issue.Type;
            TypeImage = issue.TypeImage;
            Visibility = issue.Visibility;
            Watchers = new List<IssueWatcherDto>(issue.Watchers);

            SLA = issue.SLA;
            SLATimeLeftMinutes = issue.SLATimeLeftMinutes;
            SLATimeLeftFull = issue.SLATimeLeftFull;

            Organization = issue.Organization;
        }

        /// <summary>
        /// Normal constructor: text fields start empty and every collection starts as an empty
        /// list, so views can enumerate them without null checks.
        /// </summary>
        public IssueDto(Issue issue, Project project) : base(issue)
        {
            FixedInVersion = string.Empty;
            ComponentNames = string.Empty;
            ResourceNames = string.Empty;
            AffectedVersionNumbers = string.Empty;

            // The setter fills the relative-date caches and _createdUtc from issue.
            Entity = issue;
            Project = project;
            Comments = new List<IssueCommentDto>();
            SourceControlFiles = new List<SourceControlFile>();
            Watchers = new List<IssueWatcherDto>();
            Resources = new List<IssueResourceDto>();
            Hierarchy = new List<Pair<int, IssueDto>>();
            Attachments = new List<IssueAttachmentDto>();
            Links = new List<IssueLinkDto>();
            TimeEntries = new List<IssueTimeTrackingDto>();
            CustomFields = new CustomFieldDataDto.CustomFieldDataList();
            History = new List<IssueAuditDto>();
            Components = new List<ComponentDto>();
            ChangeLog = new List<IssueAuditDto>();
            Visibility = string.Empty;

            Organization = new Organization();

            SetRelativeDates(issue);
        }

        /// <summary>
        /// Builds an empty Issue and Project, so the Project-derived properties return whatever a
        /// new Project holds rather than throwing.
        /// </summary>
        public IssueDto() : this(new Issue(), new Project())
        {
        }

        /// <summary>
        /// Closed and resolved strings stay empty when those dates are missing; created and revised
        /// are always formatted.
        /// </summary>
        private void SetRelativeDates(Issue issue)
        {
            _createdRelative = issue.Created.ToRelativeDateStringUtc();
            _revisedRelative = issue.Revised.ToRelativeDateStringUtc();
            _closedRelative = issue.ClosedDate.HasValue ? issue.ClosedDate.Value.ToRelativeDateStringUtc() : string.Empty;
            _resolvedRelative = issue.ResolvedDate.HasValue ? issue.ResolvedDate.Value.ToRelativeDateStringUtc() : string.Empty;
        }

        public bool Equals(IssueDto other)
        {
            return base.Equals(other);
        }
    }
}
