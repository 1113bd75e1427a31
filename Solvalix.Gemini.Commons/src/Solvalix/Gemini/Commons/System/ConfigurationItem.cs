/*
 * Holds one configuration setting as an id and value pair on the shared entity base. A new item
 * starts with an empty value while SettingId stays null, and both validity checks always accept
 * it.
 */
using System;
using System.Xml.Serialization;

using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.System
{
    [Serializable]
    [XmlInclude(typeof(ConfigurationItem))]
    public class ConfigurationItem : BaseEntity
    {
        public ConfigurationItem()
        {
            SettingValue = String.Empty;
        }

        public String SettingValue { get; set; }
        public String SettingId { get; set; }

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
