/*
 * Describes an enquiry queue with its name, description, owner, sequence, colour, mailboxes,
 * visibility and project.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class EnquiryQueue : BaseEntity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int UserId { get; set; }

        public int Sequence { get; set; }

        public bool? AutoSendAcknowledgement { get; set; }

        public string Color { get; set; }

        public bool Enabled { get; set; }

        public List<EnquiryMailbox> EnquiryMailboxes { get; set; }

        public List<VisibilityItem> Visibility { get; set; }

        public int ProjectId { get; set; }

        /// <summary>
        /// New queues start enabled with AutoSendAcknowledgement true, so that nullable flag is
        /// null only when assigned so. EnquiryMailboxes and Visibility stay null until assigned.
        /// </summary>
        public EnquiryQueue()
        {
            Enabled = true;
            AutoSendAcknowledgement = true;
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
