/*
 * Per-user data for one widget, identified by AppId and ControlId. The plain class holds the value
 * as a string; the generic class holds the same value parsed from JSON into T. Both are valid only
 * when AppId and ControlId pass HasValue.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(UserWidgetData))]
    public class UserWidgetData : BaseEntity
    {
		public UserWidgetData()
		{
			AppId = string.Empty;
			ControlId = string.Empty;
			Value = string.Empty;
		}

		public int UserId { get; set; }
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

	public class UserWidgetData<T> : BaseEntity
	{
		public UserWidgetData()
		{
			AppId = string.Empty;
			ControlId = string.Empty;
		}

		/// <summary>
		/// Builds the typed form from a stored record by parsing data.Value as JSON into T. Only Id
		/// is copied from the base, and a null data throws.
		/// </summary>
		public UserWidgetData(UserWidgetData data)
		{
			Id = data.Id;
			AppId = data.AppId;
			ControlId = data.ControlId;
			UserId = data.UserId;
			Value = data.Value.FromJson<T>();
		}

		public int UserId { get; set; }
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
	}
}
