/*
 * Wraps a status entity with an image path and a Disabled flag set by the caller. Statuses are
 * ordered by sequence and then label, and two are matched by entity id.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Meta;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueStatusDto : IComparer, IComparer<IssueStatusDto>, IComparable, IComparable<IssueStatusDto>, IEquatable<IssueStatusDto>, IDto<IssueStatus>
    {
        public IssueStatus Entity { get; set; }

        public string FullImagePath { get; set; }

        /// <summary>
        /// Lives on the DTO only; it is neither written to nor read from the entity.
        /// </summary>
        public bool Disabled { get; set; }

        public IssueStatusDto(IssueStatus entity)
        {
            Entity = entity;
        }

        public IssueStatusDto() : this(new IssueStatus()) { }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueStatusDto, y as IssueStatusDto);
        }

        /// <summary>
        /// Nulls sort last; otherwise Sequence decides, and Label only breaks ties.
        /// </summary>
        public int Compare(IssueStatusDto x, IssueStatusDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            var compare = x.Entity.Sequence.CompareTo(y.Entity.Sequence);

            return compare == 0 ? x.Entity.Label.CompareTo(y.Entity.Label) : compare;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueStatusDto);
        }

        public int CompareTo(IssueStatusDto other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Two statuses are equal when their entity ids match, whatever their labels or Disabled
        /// flags.
        /// </summary>
        public bool Equals(IssueStatusDto other)
        {
            return Entity.Id == other.Entity.Id;
        }
    }
}
