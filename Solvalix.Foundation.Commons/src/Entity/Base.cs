using System;

namespace Solvalix.Foundation.Commons.Entity
{
    /// <summary>
    /// Root of every entity and of the plain data objects cached beside them: an object known by its Id.
    /// </summary>
    [Serializable]
    public abstract class Base
    {
        /// <summary>
        /// Unique Id; 0 until the object is stored
        /// </summary>
        public virtual int Id { get; set; }
    }
}
