using Newtonsoft.Json;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;

namespace Solvalix.Foundation.Commons.Dto
{
    /// <summary>
    /// Base of the display objects: holds the wrapped entity, which derived DTOs re-expose with
    /// its own type. In JSON the entity is written as "BaseEntity".
    /// </summary>
    [Serializable]
    public abstract class BaseDto
    {
        protected BaseDto()
        {
        }

        protected BaseDto(BaseEntity entity)
        {
            Entity = entity;
        }

        [JsonProperty("BaseEntity")]
        public BaseEntity Entity { get; set; }

        /// <summary>
        /// The ids of a '|' delimited id column such as "|3|7|"; empty and zero entries are left
        /// out.
        /// </summary>
        public List<int> GetCollectionIds(string ids)
        {
            return ids.SplitEntries(0);
        }

        /// <summary>
        /// Two DTOs are equal when they are of the same type and wrap the same stored entity (same
        /// Id); entities not stored yet are equal only to themselves.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as BaseDto;

            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, other) || ReferenceEquals(Entity, other.Entity))
            {
                return true;
            }

            return Entity != null && other.Entity != null && Entity.Id != 0 && Entity.Id == other.Entity.Id;
        }

        public override int GetHashCode()
        {
            if (Entity == null)
            {
                return 0;
            }

            return Entity.Id != 0 ? Entity.Id.GetHashCode() ^ GetType().GetHashCode() : Entity.GetHashCode();
        }
    }
}
