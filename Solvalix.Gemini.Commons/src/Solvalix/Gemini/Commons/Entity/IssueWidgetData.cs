/*
 * Stores per-issue widget values keyed by app id and control id, in two forms: a non-generic
 * entity that holds the value as a JSON string, and a generic wrapper that holds it as a typed T.
 * The generic constructor parses the string with FromJson, and the explicit cast turns a typed
 * instance back into the string form with ToJson. Both forms are valid only when AppId and
 * ControlId pass HasValue.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(IssueWidgetData))]
    public class IssueWidgetData : BaseEntity
    {
        public IssueWidgetData()
        {
            AppId = string.Empty;
            ControlId = string.Empty;
            Value = string.Empty;
        }

        public Int32 IssueId { get; set; }

        public string AppId { get; set; }

        public string ControlId { get; set; }

        public string Value { get; set; }

        public override bool IsValidForCreate()
        {
            return AppId.HasValue() && ControlId.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return AppId.HasValue() && ControlId.HasValue();
        }
    }

    public class IssueWidgetData<T> : BaseEntity
    {
        public IssueWidgetData()
        {
            AppId = string.Empty;
            ControlId = string.Empty;
        }

        /// <summary>
        /// Copies the three ids and Id, then deserializes the JSON string in data.Value into T with
        /// FromJson.
        /// </summary>
        public IssueWidgetData(IssueWidgetData data)
        {
            this.Id = data.Id;

            this.AppId = data.AppId;
            this.ControlId = data.ControlId;
            this.IssueId = data.IssueId;

            this.Value = data.Value.FromJson<T>();
        }  

        public Int32 IssueId { get; set; }

        public string AppId { get; set; }

        public string ControlId { get; set; }

        public T Value { get; set; }

        public override bool IsValidForCreate()
        {
            return AppId.HasValue() && ControlId.HasValue();
        }

        public override bool IsValidForEdit()
        {
            return AppId.HasValue() && ControlId.HasValue();
        }

        /// <summary>
        /// The cast is explicit because it serializes Value to JSON with ToJson; Id, IssueId,
        /// AppId, ControlId and Created are copied unchanged.
        /// </summary>
        public static explicit operator IssueWidgetData(IssueWidgetData<T> data)
        {
            return new IssueWidgetData()
            {
                Id = data.Id,

                IssueId = data.IssueId,
                AppId = data.AppId,
                ControlId = data.ControlId,
                Created = data.Created,

                Value = data.Value.ToJson()
            };
        }
    }
}
