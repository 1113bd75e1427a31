/*
 * Records a message's UId string against the id of the mailbox it came from.
 */
using Solvalix.Foundation.Commons.Entity;
using System;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class MailboxMessage : BaseEntity
    {
        public int MailboxId { get; set; }

        public string UId { get; set; }

        public override bool IsValidForCreate()
        {
            throw new NotImplementedException();
        }

        public override bool IsValidForEdit()
        {
            throw new NotImplementedException();
        }
    }
}
