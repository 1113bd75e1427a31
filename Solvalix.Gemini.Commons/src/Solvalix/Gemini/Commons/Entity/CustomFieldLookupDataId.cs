/*
 * A lookup entry that also records the integer id of the custom field it belongs to.
 */
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(CustomFieldLookupDataId))]
	public class CustomFieldLookupDataId : CustomFieldLookupData
	{
		public int CustomFieldId { get; set; }
		public CustomFieldLookupDataId() : base() { }
	}
}
