using System;

namespace Solvalix.Foundation.Commons.Entity
{
    /// <summary>
    /// Base of the meta lists (types, statuses, priorities …): an entity with a label and a tag.
    /// </summary>
    [Serializable]
    public abstract class BaseMetaEntity : BaseEntity
    {
        public string Label { get; set; }

        public string Tag { get; set; }
    }
}
