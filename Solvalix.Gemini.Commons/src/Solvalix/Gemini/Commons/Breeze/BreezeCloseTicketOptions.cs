/*
 * Holds the settings for closing a ticket: a confirmation text, whether a final comment is allowed
 * and its text, a comment button label, and an integer-to-integer map in TemplateClosedStatus. The
 * constructor gives every one of these a non-null default.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Breeze
{
    [Serializable]
    public class BreezeCloseTicketOptions : BaseEntity
    {
        public string ConfirmationText { get; set; }

        public bool AllowFinalComment { get; set; }

        public string FinalCommentText { get; set; }

        public Dictionary<int, int> TemplateClosedStatus { get; set; }

        public string CommentButtonText { get; set; }

        public BreezeCloseTicketOptions()
        {
            ConfirmationText = string.Empty;
            FinalCommentText = string.Empty;
            TemplateClosedStatus = new Dictionary<int, int>();
            CommentButtonText = "Comment";
        }

        /// <summary>
        /// The getter turns TemplateClosedStatus into JSON. The setter replaces the map only when
        /// the text has a value, so null or empty input keeps the current map.
        /// </summary>
        protected string TemplateClosedStatusRaw
        {
            get
            {
                return TemplateClosedStatus.ToJson();
            }
            set
            {
                if (value.HasValue())
                {
                    TemplateClosedStatus = value.FromJson<Dictionary<int, int>>();
                }
            }
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
