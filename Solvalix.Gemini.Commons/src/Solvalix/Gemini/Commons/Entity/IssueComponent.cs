/*
 * Links an issue id to a component id as a serializable entity. The create and edit checks always
 * return true, so zero ids are accepted.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(IssueComponent))]
    [Serializable]
    public class IssueComponent : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public int IssueId { get; set; }

        public int ComponentId { get; set; }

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
