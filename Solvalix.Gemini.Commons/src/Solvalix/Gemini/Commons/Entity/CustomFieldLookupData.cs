/*
 * A single lookup entry for a custom field: a Key with its display Value. The entry can be tied to
 * a project through ProjectId and to a parent entry through ParentKey.
 */
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
	[Serializable, XmlInclude(typeof(CustomFieldLookupData))]
	public class CustomFieldLookupData
	{
		public CustomFieldLookupData()
		{            
		}

        /// <summary>
        /// ParentKey defaults to null, so callers building flat lists pass only the project, key
        /// and value.
        /// </summary>
        public CustomFieldLookupData(int? projectId, string key, string value, string parentKey = null)
        {            
            ProjectId = projectId;
            Key = key;
            Value = value;
            ParentKey = parentKey;
        }

		public int? ProjectId { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }

        public string ParentKey { get; set; }
	}
}
