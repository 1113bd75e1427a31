/*
 * An audit record of one change to an issue: who made it, which field or attribute changed, and
 * the display text and ids before and after. A record is created either with blank strings or as a
 * copy of another record. Both validity checks accept any state.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(IssueAudit))]
	public class IssueAudit : BaseEntity
	{
		public IssueAudit()
		{
			Fullname = string.Empty;
			FieldChanged = string.Empty;
			ValueBefore = string.Empty;
			ValueAfter = string.Empty;
			IdBefore = string.Empty;
			IdAfter = string.Empty;
		}

		/// <summary>
		/// Copies Id, Created, Revised and Timestamp from the base, plus every audit property
		/// declared here. A null source throws on the first read.
		/// </summary>
		public IssueAudit(IssueAudit source)
		{
			Id = source.Id;
			Created = source.Created;
			Revised = source.Revised;
			AttributeChanged = source.AttributeChanged;
			FieldChanged = source.FieldChanged;
			Fullname = source.Fullname;
			IdAfter = source.IdAfter;
			IdBefore = source.IdBefore;
			IsCustom = source.IsCustom;
			IssueId = source.IssueId;
			ProjectId = source.ProjectId;
			Timestamp = source.Timestamp;
			UserId = source.UserId;
			ValueAfter = source.ValueAfter;
			ValueBefore = source.ValueBefore;
		}

		public int IssueId { get; set; }
		public int ProjectId { get; set; }
		/// <summary>
		/// UserId is nullable, so a change can be recorded without a user.
		/// </summary>
		public int? UserId { get; set; }
		public string Fullname { get; set; }
		public ItemAttributeVisibility AttributeChanged { get; set; }
		public string FieldChanged { get; set; }
		public string ValueBefore { get; set; }
		public string ValueAfter { get; set; }
		public string IdBefore { get; set; }
		public string IdAfter { get; set; }
		public bool IsCustom { get; set; }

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
