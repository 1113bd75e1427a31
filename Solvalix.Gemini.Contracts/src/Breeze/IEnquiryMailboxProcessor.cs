/*
 * Processes one enquiry mailbox against a set of message strings and returns the resulting
 * enquiries and mailbox messages as a pair. The ref messageLog lets the implementation replace the
 * caller's log string.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Breeze
{
   /// <summary>
   /// IEnquiryMailboxProcessor Basic Functionality
   /// </summary>
    public interface IEnquiryMailboxProcessor
    {
        Pair<List<Enquiry>, List<MailboxMessage>> Process(EnquiryMailbox mailbox, HashSet<string> messages, ref string messageLog);
    }
}
