/*
 * Bundles an enquiry with its issue, comment, mailbox and queue, plus an Abort flag and a Message
 * list that the constructor starts empty.
 */
using Solvalix.Gemini.Commons.Dto;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Breeze
{
    [Serializable]
    public class ProcessBag
    {
        public Enquiry Enquiry { get; set; }

        public IssueDto Issue { get; set; }

        public IssueCommentDto Comment { get; set; }

        public bool Abort { get; set; }

        public List<string> Message { get; set; }

        public EnquiryMailbox EnquiryMailbox { get; set; }

        public EnquiryQueue EnquiryQueue { get; set; }

        public ProcessBag()
        {
            Message = new List<string>();
        }
    }
}
