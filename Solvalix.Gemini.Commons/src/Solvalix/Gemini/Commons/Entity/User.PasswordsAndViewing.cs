/*
 * PreviousPasswords starts with an empty list so callers can add entries directly; UserViewing
 * pairs an issue id and a user id with a view time.
 */
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Entity
{
    public class PreviousPasswords
    {
        public List<string> Passwords { get; set; }
        public PreviousPasswords()
        {
            Passwords = new List<string>();
        }
    }


    public class UserViewing
    {
        public int IssueId { get; set; }
        public int UserId { get; set; }
        public DateTime DateViewed { get; set; }
    }
}
