/*
 * Groups timeline activity into three lists of nested entry types (created items, comments and
 * field updates) and a from/to date range. The constructor creates all three lists empty, so
 * callers can add entries without null checks. FromDate and ToDate stay at DateTime.MinValue until
 * they are set. Each update entry creates its own empty change list in its constructor, so one
 * update can carry several field changes.
 */
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models
{
    public class ActivityTimelineModel : BaseModel
    {
        public List<CreatedModel> Created { get; set; }

        public List<CommentModel> Comments { get; set; }

        public List<UpdatedModel> Updated { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public ActivityTimelineModel()
        {
            Created = new List<CreatedModel>();
            Comments = new List<CommentModel>();
            Updated = new List<UpdatedModel>();
        }

        /// <summary>
        /// Carries the full item DTO, whereas comment and update entries carry flat id, key and
        /// project fields.
        /// </summary>
        public class CreatedModel
        {
            public IssueDto Item { get; set; }

            public int UserId { get; set; }

            public bool UseGravatar { get; set; }

            public CreatedModel()
            {
            }
        }

        public class CommentModel
        {
            public int IssueId { get; set; }

            public int ProjectId { get; set; }

            public string ProjectCode { get; set; }

            public string IssueKey { get; set; }

            public string Author { get; set; }

            public int UserId { get; set; }

            public string Comment { get; set; }

            public DateTime Dated { get; set; }

            public bool UseGravatar { get; set; }

            public CommentModel()
            {
            }
        }

        public class UpdatedModel
        {
            public class ChangeLog
            {
                public string Field     { get; set; }
                public string Change    { get; set; }
                public string Author    { get; set; }
                public DateTime Dated   { get; set; }

                public ChangeLog()
                {
                    
                }
            }

            public int       IssueId      { get; set; }
            public string    IssueKey     { get; set; }
            public int       ProjectId    { get; set; }
            public string    ProjectCode  { get; set; }
            public string    Title        { get; set; }

            /// <summary>
            /// Each entry records one changed field with its change text, author and date; an
            /// update can hold any number of them, including none.
            /// </summary>
            public List<ChangeLog> Changes { get; set; }

            public UpdatedModel()
            {
                Changes = new List<ChangeLog>();
            }

            public bool UseGravatar { get; set; }

            public int UserId { get; set; }
        }
    }
}
