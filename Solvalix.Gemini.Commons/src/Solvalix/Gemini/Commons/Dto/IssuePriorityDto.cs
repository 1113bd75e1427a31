/*
 * Wraps a priority entity with a display image path and orders priorities by sequence number,
 * using the label as a tie-breaker; equality is decided by entity id alone.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Meta;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssuePriorityDto : IComparer, IComparer<IssuePriorityDto>, IComparable, IComparable<IssuePriorityDto>, IEquatable<IssuePriorityDto>, IDto<IssuePriority>
    {
        public IssuePriority Entity { get; set; }

        /// <summary>
        /// Set by the caller; unlike Image, it is not read from the entity.
        /// </summary>
        public string FullImagePath { get; set; }

        /// <summary>
        /// The entity's image path, as the inline grid reads and edits it.
        /// </summary>
        [JsonIgnore]
        public string Image
        {
            get { return Entity.Image; }
            set { Entity.Image = value; }
        }

        public IssuePriorityDto(IssuePriority entity)
        {
            Entity = entity;
        }

        public IssuePriorityDto() : this(new IssuePriority()) { }

        public int Compare(object x, object y)
        {
            return Compare(x as IssuePriorityDto, y as IssuePriorityDto);
        }

        /// <summary>
        /// Nulls sort last. Otherwise the lower Sequence sorts first: sequences 1 and 3 give a
        /// negative result without looking at labels, while equal sequences fall back to a
        /// culture-sensitive label comparison.
        /// </summary>
        public int Compare(IssuePriorityDto x, IssuePriorityDto y)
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
            return CompareTo(obj as IssuePriorityDto);
        }

        public int CompareTo(IssuePriorityDto other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Compares entity ids only, so two DTOs with different labels but the same id are equal;
        /// other and both entities must be non-null.
        /// </summary>
        public bool Equals(IssuePriorityDto other)
        {
            return Entity.Id == other.Entity.Id;
        }
    }
}
