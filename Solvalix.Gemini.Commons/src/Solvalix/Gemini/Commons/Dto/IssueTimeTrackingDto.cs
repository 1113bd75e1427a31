/*
 * Presents a time entry on an issue with a time type and person name set by the caller, and keeps
 * a relative "created" text in step with the entity. Entries sort by their entry date, not by when
 * they were recorded.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueTimeTrackingDto : BaseDto, IComparer<IssueTimeTrackingDto>, IComparer, IComparable<IssueTimeTrackingDto>, IComparable
    {
        public string CreatedRelative { get; private set; }

        /// <summary>
        /// TimeType and Fullname are not filled here and stay null until a caller sets them.
        /// </summary>
        public string TimeType { get; set; }

        public string Fullname { get; set; }

        [JsonProperty("BaseEntity")]
        public new IssueTimeTracking Entity { get => (IssueTimeTracking)base.Entity; set { base.Entity = value; SetRelativeDates(value); } }

        public IssueTimeTrackingDto(IssueTimeTracking entity) : base(entity)
        {
            Entity = entity;
            SetRelativeDates(entity);
        }

        public IssueTimeTrackingDto() : this(new IssueTimeTracking())
        {

        }

        private void SetRelativeDates(IssueTimeTracking entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }

        // Methods
        public int Compare(object x, object y)
        {
            return Compare(x as IssueTimeTrackingDto, y as IssueTimeTrackingDto);
        }
        /// <summary>
        /// Nulls sort last. Otherwise an entry dated earlier comes first even if it was created
        /// later, since EntryDate, not Created, is compared.
        /// </summary>
        public int Compare(IssueTimeTrackingDto x, IssueTimeTrackingDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Entity.EntryDate.CompareTo(y.Entity.EntryDate);
        }
        /// <summary>
        /// An argument that is not an IssueTimeTrackingDto is treated as null, so the result is -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueTimeTrackingDto);
        }
        public int CompareTo(IssueTimeTrackingDto other)
        {
            return Compare(this, other);
        }
    }
}
