/*
 * An attachment tied to an issue, and also to one comment on it when CommentId is set.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable, XmlInclude(typeof(IssueAttachment))]
    public class IssueAttachment : BaseAttachment
    {
        public IssueAttachment()
            : base() { }

		public int IssueId { get; set; }
		public int? CommentId { get; set; }
    }
}
