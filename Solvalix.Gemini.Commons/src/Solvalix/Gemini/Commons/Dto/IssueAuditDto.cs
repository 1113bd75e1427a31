/*
 * Presents one audit record of an issue, with its author and date read from the entity and field
 * and change text set by the caller. A relative "created" text is refreshed on each entity
 * assignment. Instances are ordered by creation time through a single typed Compare.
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
    public class IssueAuditDto : BaseDto, IComparer<IssueAuditDto>, IComparer, IComparable<IssueAuditDto>, IComparable
    {
        public string CreatedRelative { get; private set; }

        [JsonProperty("BaseEntity")]
        public new IssueAudit Entity { get => (IssueAudit)base.Entity; set { base.Entity = value; SetRelativeDates(value); } }

        /// <summary>
        /// Field and Change start empty; FullChange stays null until a caller sets it.
        /// </summary>
        public IssueAuditDto(IssueAudit entity) : base(entity)
        {
            Entity = entity;
            SetRelativeDates(entity);
            Field = string.Empty;
            Change = string.Empty;
        }

        public IssueAuditDto() : this(new IssueAudit())
        {

        }

        private void SetRelativeDates(IssueAudit entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }

        // Methods
        public int Compare(object x, object y)
        {
            return Compare(x as IssueAuditDto, y as IssueAuditDto);
        }
        /// <summary>
        /// Nulls sort last; otherwise earlier Created values sort first, so a list sorted with this
        /// comparer runs from oldest to newest.
        /// </summary>
        public int Compare(IssueAuditDto x, IssueAuditDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Entity.Created.CompareTo(y.Entity.Created);
        }
        /// <summary>
        /// An argument that is not an IssueAuditDto becomes null, so it sorts after this instance
        /// and the result is -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueAuditDto);
        }
        public int CompareTo(IssueAuditDto other)
        {
            return Compare(this, other);
        }
        public string Field { get; set; }

        public string Author => Entity.Fullname;

        public string Change { get; set; }

        public string FullChange { get; set; }

        public DateTime Date => Entity.Created;
    }
}
