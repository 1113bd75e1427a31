using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Project milestone
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Version))]
    public class Version : BaseEntity
    {
        public Version()
	        : base()
        {
            Name = string.Empty;
            Label = string.Empty;
        }

        /// <summary>
        /// Project the milestone belongs to
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// Default milestone name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Display label for the milestone
        /// </summary>
        public String Label { get; set; }

        /// <summary>
        /// Flag to determine if the milestone has been released
        /// </summary>
        public bool Released { get; set; }

        /// <summary>
        /// Sequence number to determine order
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// Start date of the release
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Release date of the milestone
        /// </summary>
        public DateTime? ReleaseDate { get; set; }

        /// <summary>
        /// Parent milestone Id
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Archived versions stay on their items but drop out of the lists that offer versions.
        /// </summary>
        public bool Archived { get; set; }

        /// <summary>
        /// Is this a child milestone, i.e. has a ParentId
        /// </summary>
        public bool IsChild
        {
            // Any ParentId value, including 0, counts as a child. Issue.IsSubIssue treats 0
            // differently.
            get
            {
                return ParentId != null;
            }
        }
        
        /// <summary>
        /// Has start and release dates
        /// </summary>
        public bool HasDates 
        {
            // True only when both dates are set. It does not check their order.
            get
            {
                return StartDate != null && ReleaseDate != null;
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
