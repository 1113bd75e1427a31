/*
 * Links one issue to one version by their ids, both 0 until set; validation accepts any values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(IssueAffectedVersion))]
    public class IssueAffectedVersion : BaseEntity
    {
        public int IssueId { get; set; }

        public int VersionId { get; set; }

        public IssueAffectedVersion()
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
