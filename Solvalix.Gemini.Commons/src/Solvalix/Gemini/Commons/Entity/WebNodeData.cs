/*
 * Stores one key and value string for the web node named by NodeGuid; validation accepts any
 * values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(WebNode))]
    public class WebNodeData : BaseEntity
    {
        public string NodeGuid { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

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
