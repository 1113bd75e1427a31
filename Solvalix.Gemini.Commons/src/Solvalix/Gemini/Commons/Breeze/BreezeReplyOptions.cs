/*
 * Pairs an Interval value with a list of email entries. Each entry ties an address to project ids
 * and carries a flag for using the user's full name. Both constructors start their lists empty.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Breeze
{
    public class BreezeReplyOptions
    {
        public object Interval { get; set; }

        public List<BreezeEmailProjects> Emails { get; set; }

        public class BreezeEmailProjects : Foundation.Commons.Entity.BaseEntity
        {
            public override int Id { get; set; }

            public override bool Active { get; set; }

            public string Email { get; set; }

            public List<int> Projects { get; set; }

            public bool UseUserFullname { get; set; }

            /// <summary>
            /// Active starts true here, so a new entry is active unless set otherwise. Id and
            /// Active are overridden as plain auto-properties.
            /// </summary>
            public BreezeEmailProjects()
            {
                Email = string.Empty;
                Projects = new List<int>();
                Active = true;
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

        public BreezeReplyOptions()
        {
            Emails = new List<BreezeEmailProjects>();
        }
    }
}
