using System;
using System.Collections.Generic;

namespace Solvalix.Foundation.Commons.Entity
{
    /// <summary>
    /// Base of every stored entity: Id, audit dates and state flags, and the validation that business objects call
    /// before they create or edit one.
    /// </summary>
    [Serializable]
    public abstract class BaseEntity : Base
    {
        protected BaseEntity()
        {
            Active = true;
            Errors = new List<string>();
        }

        public DateTime Created { get; set; }

        public DateTime Revised { get; set; }

        /// <summary>
        /// Time of the last change as the database keeps it
        /// </summary>
        public DateTime Timestamp { get; set; }

        public virtual bool Active { get; set; }

        public bool Archived { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// Messages left by the last failed validation
        /// </summary>
        public List<string> Errors { get; set; }

        public bool IsNew
        {
            get { return Id == 0; }
        }

        public bool IsExisting
        {
            get { return Id > 0; }
        }

        public virtual bool IsValidForCreate()
        {
            return true;
        }

        public virtual bool IsValidForEdit()
        {
            return true;
        }
    }
}
