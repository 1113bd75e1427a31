/*
 * Entity holding only a group name, which starts null; both validity checks return true, so any
 * instance passes them.
 */
using System;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [global::System.Xml.Serialization.XmlInclude(typeof(ActiveDirectoryGroup))]
    [Serializable]
    public class ActiveDirectoryGroup : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public string Name { get; set; }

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
