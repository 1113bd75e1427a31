/*
 * Holds the fields of an email reply: recipients, a list of BreezeEmailProjects entries with a
 * FromSelected number, the reply text and the issue attachments.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class EmailReplyOptions
    {
        public string To { get; set; }

        public string ToName { get; set; }

        public string Cc { get; set; }

        public string Bcc { get; set; }

        public List<BreezeReplyOptions.BreezeEmailProjects> From { get; set; }

        public int FromSelected { get; set; }

        public string Reply { get; set; }

        public List<Entity.IssueAttachment> Attachments { get; set; }
    }
}
