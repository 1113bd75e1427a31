/*
 * Wraps an issue link entity together with DTOs for the two linked issues and a link type string.
 * It keeps a stored relative-time text for the link's creation moment, refreshed each time Entity
 * is assigned. Links are ordered by creation time through both the comparer and the comparable
 * interfaces.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueLinkDto : BaseDto, IComparer<IssueLinkDto>, global::System.Collections.IComparer, IComparable<IssueLinkDto>, IComparable
    {
        public string CreatedRelative { get; private set; }
     
        /// <summary>
        /// Neither constructor sets Issue, OtherIssue or LinkType, so they stay null until a caller
        /// assigns them.
        /// </summary>
        public IssueDto Issue { get; set; }
        public IssueDto OtherIssue { get; set; }

        public string LinkType { get; set; }


        [JsonProperty("BaseEntity")]
        public new IssueLink Entity
        {
            get
            {
                return (IssueLink)base.Entity;
            }
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        public IssueLinkDto(IssueLink entity) : base(entity)
        {
            Entity = entity;

            SetRelativeDates(entity);
        }

        public IssueLinkDto() : this(new IssueLink()) { }
        
        private void SetRelativeDates(IssueLink entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();

        }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueLinkDto, y as IssueLinkDto);
        }

        public int Compare(IssueLinkDto x, IssueLinkDto y)
        {
            // A null x sorts after everything and a null y sorts after x; non-null links compare
            // by Created, earliest first.
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }


            return x.Entity.Created.CompareTo(y.Entity.Created);
        }


        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueLinkDto);
        }

        public int CompareTo(IssueLinkDto other)
        {
            return Compare(this, other);
        }
    }
}
