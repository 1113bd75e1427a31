/*
 * Holds an issue type entity directly instead of through the base DTO, along with an image path.
 * Types are ordered by their Sequence number and then by Label, and equality compares only entity
 * Ids.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueTypeDto : IComparer<IssueTypeDto>, global::System.Collections.IComparer, IComparable<IssueTypeDto>, IComparable, IEquatable<IssueTypeDto>, IDto<IssueType>
    {
        public IssueType Entity
        {
            get;
            set;
        }

        public string FullImagePath { get; set; }

        public IssueTypeDto(IssueType entity)
        {
            Entity = entity;
        }

        public IssueTypeDto()
            : this(new IssueType())
        {
        }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueTypeDto, y as IssueTypeDto);
        }

        public int Compare(IssueTypeDto x, IssueTypeDto y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            // Sequence decides first, and Label decides only on a tie; for example, two types at
            // sequence 1 labelled Bug and Task put Bug first.
            int compare = x.Entity.Sequence.CompareTo(y.Entity.Sequence);

            if (compare != 0)
            {
                return compare;
            }

            return x.Entity.Label.CompareTo(y.Entity.Label);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueTypeDto);
        }

        public int CompareTo(IssueTypeDto other)
        {
            return Compare(this, other);
        }

        public bool Equals(IssueTypeDto other)
        {
            // Two DTOs with the same entity Id are equal even if their labels or image paths
            // differ.
            return Entity.Id == other.Entity.Id;
        }
    }
}
