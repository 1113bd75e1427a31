/*
 * Carries counts for one project as integer auto-properties. Created, closed and comment-created
 * counts each come in four buckets, W0 to W3, plus a since-last-login figure, and there is an
 * open-issue count. Nothing is computed here, and every value is 0 until set.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(ProjectSummaryEN))]
    [Serializable]
    public class ProjectSummaryEN : BaseEN
    {
        public int ProjectID { get; set; }
        public int CreatedW0 { get; set; }
        public int CreatedW1 { get; set; }
        public int CreatedW2 { get; set; }
        public int CreatedW3 { get; set; }
        public int CreatedSinceLastLogin { get; set; }
        public int ClosedW0 { get; set; }
        public int ClosedW1 { get; set; }
        public int ClosedW2 { get; set; }
        public int ClosedW3 { get; set; }
        public int ClosedSinceLastLogin { get; set; }
        public int CommentCreatedW0 { get; set; }
        public int CommentCreatedW1 { get; set; }
        public int CommentCreatedW2 { get; set; }
        public int CommentCreatedW3 { get; set; }
        public int CommentCreatedSinceLastLogin { get; set; }
        public int OpenIssues { get; set; }
    }
}
