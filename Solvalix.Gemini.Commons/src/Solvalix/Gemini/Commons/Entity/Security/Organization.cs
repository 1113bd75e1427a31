using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    /// <summary>
    /// Represents an organization, such as a business/client. 
    /// </summary>
    [XmlInclude(typeof(Organization))]
    [Serializable]
    public class Organization : BaseEntity
    {
        /// <summary>
        /// What is the details of the organization? Typically a company or client name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Optional description of the organization for internal use.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The members of the company.
        /// </summary>
        public IList<OrganizationMembership> Members_Persist { get; set; }

        /// <summary>
        /// The members of the company.
        /// </summary>
        public List<OrganizationMembership> Members
        {
            // Returns a copy, so adding to or removing from Members does not change the stored
            // list; assign the property to change membership. Members_Persist must be non-null,
            // because the List constructor throws on null.
            get
            {
                return new List<OrganizationMembership>(Members_Persist);
            }
            // Stores the given list itself, not a copy.
            set
            {
                Members_Persist = value;
            }
        }

        /// <summary>
        /// Copies only Id, Name and Description, plus a new member list. The membership objects in
        /// that list are shared with the source.
        /// </summary>
        public Organization(Organization clone)
        {
            Id = clone.Id;
            Name = clone.Name;
            Description = clone.Description;
            Members = new List<OrganizationMembership>(clone.Members);
        }

        /// <summary>
        /// Starts with empty strings and an empty member list, so Members can be read at once.
        /// </summary>
        public Organization() : base()
        {
            Name = String.Empty;
            Description = String.Empty;
            Members = new List<OrganizationMembership>();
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
