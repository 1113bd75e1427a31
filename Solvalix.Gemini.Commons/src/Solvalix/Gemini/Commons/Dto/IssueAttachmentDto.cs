/*
 * Wraps an issue attachment entity and keeps a relative-time text for its creation moment in step
 * with whichever entity is assigned. Attachments are ordered by creation time. The generic and
 * non-generic comparer and comparable interfaces all lead into the one typed Compare.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueAttachmentDto : BaseDto, IComparer<IssueAttachmentDto>, global::System.Collections.IComparer, IComparable<IssueAttachmentDto> , IComparable
    {
        public string CreatedRelative { get; private set; }
    

        public string IconPath { get; set; }

        public bool IsImage { get; set; }

        [JsonProperty("BaseEntity")]
        public new IssueAttachment Entity
        {
            get
            {
                return (IssueAttachment)base.Entity;
            }
            set
            {
                base.Entity = value;
                SetRelativeDates(value);
            }
        }

        public IssueAttachmentDto(IssueAttachment entity) : base(entity)
        {
            Entity = entity;

            SetRelativeDates(entity);
        }

        public IssueAttachmentDto()
            : this(new IssueAttachment())
        {
            IconPath = string.Empty;
        }

        private void SetRelativeDates(IssueAttachment entity)
        {
            // The text is computed when the entity is assigned and then stored, so it does not
            // change as time passes until Entity is set again.
            CreatedRelative = entity.Created.ToRelativeDateStringUtc();
        }

        /// <summary>
        /// Arguments that are not IssueAttachmentDto become null through the as cast and sort as
        /// nulls.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare(x as IssueAttachmentDto, y as IssueAttachmentDto);
        }

        public int Compare(IssueAttachmentDto x, IssueAttachmentDto y)
        {
            // A null x sorts after everything, and a null y then sorts after x; otherwise the
            // earlier Created comes first.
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
            return CompareTo(obj as IssueAttachmentDto);
        }

        public int CompareTo(IssueAttachmentDto other)
        {
            return Compare(this, other);
        }
    }
}
