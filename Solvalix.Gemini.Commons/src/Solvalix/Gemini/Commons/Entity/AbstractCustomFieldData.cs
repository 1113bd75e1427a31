/*
 * Holds one stored custom-field value for an issue, with attachment values as a subclass that
 * carries file bytes. Data holds the value as text, while NumericData and DateData hold optional
 * typed copies. AttachmentCustomFieldData converts to and from the base shape by copying fields
 * one by one, and neither direction copies every field.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(AbstractCustomFieldData))]
    [Serializable]
    public class AbstractCustomFieldData : BaseEntity
    {
        public AbstractCustomFieldData()
        {            
            Data = string.Empty;
            Tag = string.Empty;
        }

        public int CustomFieldId { get; set; }
        public int UserId { get; set; }
        public int IssueId { get; set; }
        public int ProjectId { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Used for indexing in ES.
        /// </summary>
        public double? NumericData { get; set; }

        /// <summary>
        /// Used for indexing in ES.
        /// </summary>
        public DateTime? DateData { get; set; }

        /// <summary>
        /// Excluded from JSON serialisation, so it does not survive a JSON round trip.
        /// </summary>
        [JsonIgnore]
        public string Tag { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }

    /// <summary>
    /// Used to maintain the link from any text based custom fields to issues.
    /// </summary>
    [XmlInclude(typeof(AttachmentCustomFieldData))]
    [Serializable]
    public class AttachmentCustomFieldData : AbstractCustomFieldData
    {
        public AttachmentCustomFieldData()
        {
        }

        /// <summary>
        /// The base constructors run first, then Id, CustomFieldId, Created, Data, IssueId,
        /// ProjectId and UserId are copied; Tag keeps its empty default and NumericData, DateData
        /// and FileData are not set.
        /// </summary>
        public AttachmentCustomFieldData(AbstractCustomFieldData customField)
        {
            Id = customField.Id;
            CustomFieldId = customField.CustomFieldId;
            Created = customField.Created;
            Data = customField.Data;
            IssueId = customField.IssueId;
            ProjectId = customField.ProjectId;
            UserId = customField.UserId;
        }

        /// <summary>
        /// Builds a new CustomFieldData with the same ids, Data and Tag; FileData, NumericData and
        /// DateData are not carried over, and because the operator is explicit a cast is required.
        /// </summary>
        public static explicit operator CustomFieldData(AttachmentCustomFieldData source)
        {
            return new CustomFieldData
            {
                Id = source.Id,
                CustomFieldId = source.CustomFieldId,
                Created = source.Created,
                Data = source.Data,
                IssueId = source.IssueId,
                ProjectId = source.ProjectId,
                UserId = source.UserId,
                Tag = source.Tag
            };
        }

        public byte[] FileData { get; set; }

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
