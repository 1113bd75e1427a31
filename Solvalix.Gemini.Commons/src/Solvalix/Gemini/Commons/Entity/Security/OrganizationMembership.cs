/*
 * Records that one user belongs to one organisation by their two ids; both validity checks always
 * accept, and neither id is checked.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    /// <summary>
    /// Does user X belong to Organization Y.
    /// </summary>
    [XmlInclude(typeof(OrganizationMembership))]
    [Serializable]
    public class OrganizationMembership : BaseEntity
    {
        public int OrganizationId { get; set; }
        public int UserId { get; set; }

        public OrganizationMembership() {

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
