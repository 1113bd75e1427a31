/*
 * One time entry logged by a user against an issue in a project, with hours, minutes, an optional
 * time type and a comment.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(IssueTimeTracking))]
    public class IssueTimeTracking : BaseEntity
    {
        public IssueTimeTracking()
        {
            Comment = String.Empty;
        }

		public int ProjectId { get; set; }
		public int IssueId { get; set; }
		public int UserId { get; set; }
		public int Hours { get; set; }
		public int Minutes { get; set; }
		public int? TimeTypeId { get; set; }
		public string Comment { get; set; }
		public DateTime EntryDate { get; set; }

        /// <summary>
        /// An entry is valid only when at least one of the two numbers is positive. For example, 0h
        /// 15m passes and 0h 0m fails.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return Hours > 0 || Minutes > 0;
        }

        public override bool IsValidForEdit()
        {
            return Hours > 0 || Minutes > 0;
        }
    }
}
