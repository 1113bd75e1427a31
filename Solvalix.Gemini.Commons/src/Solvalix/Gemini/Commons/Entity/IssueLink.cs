/*
 * A link from IssueId to OtherIssueId, with LinkTypeId giving the kind of link. Both validity
 * checks accept any values, including zero ids.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(IssueLink))]
	public class IssueLink : BaseEntity
	{
		public int IssueId { get; set; }
		public int OtherIssueId { get; set; }
		public int LinkTypeId { get; set; }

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
