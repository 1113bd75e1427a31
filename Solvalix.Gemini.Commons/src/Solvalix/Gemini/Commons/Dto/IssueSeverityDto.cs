/*
 * Wraps a severity entity with a display image path, sorts severities by sequence and then label,
 * and treats two as equal when their entity ids match.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Meta;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueSeverityDto : IComparer, IComparer<IssueSeverityDto>, IComparable, IComparable<IssueSeverityDto>, IEquatable<IssueSeverityDto>, IDto<IssueSeverity>
    {
        public IssueSeverity Entity { get; set; }

        /// <summary>
        /// Full image path set by the caller, kept apart from the entity's own Image value.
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

        public IssueSeverityDto(IssueSeverity entity)
        {
            Entity = entity;
        }

        public IssueSeverityDto() : this(new IssueSeverity()) { }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueSeverityDto, y as IssueSeverityDto);
        }

        /// <summary>
        /// Null arguments sort last. When two severities have equal Sequence, say both 2, the order
        /// comes from comparing Label, which must be non-null on x.
        /// </summary>
        public int Compare(IssueSeverityDto x, IssueSeverityDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            var compare = x.Entity.Sequence.CompareTo(y.Entity.Sequence);

            return compare == 0 ? x.Entity.Label.CompareTo(y.Entity.Label) : compare;
        }

        /// <summary>
        /// An argument that is not a severity is cast to null, so this instance sorts before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueSeverityDto);
        }

        public int CompareTo(IssueSeverityDto other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Equality uses entity ids only; a null other throws.
        /// </summary>
        public bool Equals(IssueSeverityDto other)
        {
            return Entity.Id == other.Entity.Id;
        }
    }
}
