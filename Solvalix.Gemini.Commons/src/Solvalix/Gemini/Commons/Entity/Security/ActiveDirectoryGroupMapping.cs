/*
 * Links a project group id to a directory group id and records when that link was last
 * synchronised.
 */
using System;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [global::System.Xml.Serialization.XmlInclude(typeof(ActiveDirectoryGroupMapping))]
    [Serializable]
    public class ActiveDirectoryGroupMapping : Solvalix.Foundation.Commons.Entity.BaseEntity
    {
        public ActiveDirectoryGroupMapping()
        {
            // A new mapping starts at a fixed early date instead of DateTime.MinValue, so it
            // compares earlier than any real synchronisation time.
            LastSyncDate = new DateTime(1900, 1, 1);
        }

        public int ProjectGroupId { get; set; }


        public int ADGroupId { get; set; }



        public DateTime LastSyncDate { get; set; }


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
