/*
 * Wraps an issue comment entity with its attachment DTOs, a visibility string and a stored
 * relative-time text for the comment's creation moment, which is refreshed whenever Entity is
 * assigned. Comments are ordered by creation time. The generic and non-generic comparer and
 * comparable interfaces all lead into the typed Compare.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueCommentDto : BaseDto, IComparer<IssueCommentDto>, global::System.Collections.IComparer, IComparable<IssueCommentDto>, IComparable
    {   
        public string CreatedRelative { get; private set; }


        public string Visibility { get; set; }

        public List<IssueAttachmentDto> Attachments { get; set; }

        [JsonProperty("BaseEntity")]
        public new IssueComment Entity
        {
            get
            {
                return (IssueComment)base.Entity;
            }
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        public IssueCommentDto(IssueComment entity) : base(entity)
        {
            Entity = entity;

            // Attachments starts as an empty list and Visibility as an empty string, so a fresh
            // DTO has neither one null.
            Attachments = new List<IssueAttachmentDto>();
            Visibility = string.Empty;

            SetRelativeDates(entity);
        }

        public IssueCommentDto() : this(new IssueComment()) { }

        private void SetRelativeDates(IssueComment entity)
        {
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();

        }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueCommentDto, y as IssueCommentDto);
        }

        public int Compare(IssueCommentDto x, IssueCommentDto y)
        {
            // A null x sorts last, then a null y sorts after x; for example, a comment created at
            // 09:00 sorts before one created at 10:00.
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
            return CompareTo(obj as IssueCommentDto);
        }

        public int CompareTo(IssueCommentDto other)
        {
            return Compare(this, other);
        }
    }
}
