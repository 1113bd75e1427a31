/*
 * Records a web node by its NodeGuid; validation accepts any value.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(WebNode))]
    public class WebNode : BaseEntity
    {
        public string NodeGuid { get; set; }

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
