/*
 * Pairs an issue id with a user id as a serializable entity. Both validity checks always return
 * true, so zero or repeated pairs are accepted.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(IssueResource))]
    [Serializable]
    public class IssueResource : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public int IssueId { get; set; }

        public int UserId { get; set; }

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
