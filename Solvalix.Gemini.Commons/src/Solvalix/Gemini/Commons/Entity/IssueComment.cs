/*
 * Serializable comment on an issue that carries the issue, project and author ids, the comment
 * text, a closing flag, a visibility value and attachments. Creation requires comment text, and
 * edits are always accepted.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{    
    [Serializable]
    [XmlInclude(typeof(IssueComment))]
    public class IssueComment : BaseEntity
    {
        public Int32 IssueId { get; set; }
        public Int32 ProjectId { get; set; }
        public Int32 UserId { get; set; }

        public string Comment { get; set; }
        public string Fullname { get; set; }

        public bool IsClosing { get; set; }
        public Int32 Visibility { get; set; }
        public List<IssueAttachment> Attachments { get; set; }

        public IssueOriginatorType OriginatorType { get; set; }
        public string OriginatorData { get; set; }

        /// <summary>
        /// Sets the strings to empty and Attachments to an empty list so callers can add to it
        /// without a null check; the origin defaults to Gemini and Visibility defaults to 1.
        /// </summary>
        public IssueComment()
        {
            Comment = string.Empty;
            Fullname = string.Empty;
            Attachments = new List<IssueAttachment>();
            OriginatorType = IssueOriginatorType.Gemini;
            Visibility = 1;
        }

        public override bool IsValidForCreate()
        {
            // Creation fails only when Comment fails the HasValue check; the ids and attachments
            // are not examined.
            if (!Comment.HasValue())
            {
                return false;
            }

            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
