/*
 * Serializable link between an issue, its project and a watcher given by an optional user id and
 * an email. Both validity checks return true, so any combination of fields is accepted.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(IssueWatcher))]
    public class IssueWatcher : BaseEntity
    {
        public Int32 IssueId { get; set; }
        public Int32 ProjectId { get; set; }
        public Int32? UserId { get; set; }
        public string Email { get; set; }

        public IssueWatcher()
        {            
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
