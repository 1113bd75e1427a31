/*
 * Records one user's vote on one issue as a pair of ids, both 0 until set; validation accepts any
 * values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(IssueVote))]
    public class IssueVote : BaseEntity
    {
        public int IssueId { get; set; }

        public int UserId { get; set; }


        public IssueVote()
        {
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
