/*
 * A concrete custom field value that can be created empty or filled from any
 * AbstractCustomFieldData. This lets a value held as the abstract type be turned into this
 * serializable class.
 */
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(CustomFieldData))]
    public class CustomFieldData : AbstractCustomFieldData
    {
        public CustomFieldData()
            : base() { }

        /// <summary>
        /// Copies the listed properties from source one by one. A null source throws when its first
        /// property is read.
        /// </summary>
        public CustomFieldData(AbstractCustomFieldData source)
            : this()
        {
            Created = source.Created;
            CustomFieldId = source.CustomFieldId;
            Data = source.Data;
            DateData = source.DateData;
            Id = source.Id;
            IssueId = source.IssueId;
            NumericData = source.NumericData;
            ProjectId = source.ProjectId;
            Revised = source.Revised;
            UserId = source.UserId;
            Tag = source.Tag;
        }
    }

}
