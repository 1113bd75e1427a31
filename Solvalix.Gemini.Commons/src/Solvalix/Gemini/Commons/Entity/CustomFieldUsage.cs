/*
 * Serializable entity that pairs a custom field id with a project id; all three ids start at zero.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Entity;
using Newtonsoft.Json;
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(CustomFieldUsage))]
    public class CustomFieldUsage : BaseEntity
    {
        /// <summary>
        /// No validation override rejects zero ids, so callers must assign CustomFieldId and
        /// ProjectId themselves.
        /// </summary>
        public CustomFieldUsage()
        {
            this.Id = 0;
            CustomFieldId = 0;
            ProjectId = 0;
        }

        public int CustomFieldId { get; set; }
        public int ProjectId { get; set;  }

        /// <summary>
        /// Both overrides return true without checking any field.
        /// </summary>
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
