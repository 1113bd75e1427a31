using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// Represents a component of a project, typically a sub-system that has a team dedicated to it.
    /// </summary>
    [XmlInclude(typeof(Component))]
    [Serializable]
    public class Component : BaseEntity
    {

        /// <summary>
        /// Id of the project that owns this component.
        /// </summary>
        public int ProjectId { get; set; }

		/// <summary>
		/// Name of the component.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Description of the component.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Is the component available for inclusion in the component field against an issue? 
		/// </summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// Be default an issue raised against this component will be assigned to this person.
		/// </summary>
		public int? Lead { get; set; }
        
        /// <summary>
		/// If this component belongs to another component (optional). 
		/// </summary>
		public int? ParentId { get; set; }

        /// <summary>
        /// Sequence in which the components appear. 
        /// </summary>
        public int Sequence { get; set; }
        
        /// <summary>
        /// A component counts as a child exactly when ParentId has a value. The parent's existence
        /// is not checked here.
        /// </summary>
        public bool IsChild
        {
            get
            {
                return ParentId.HasValue;
            }
        }
        
        /// <summary>
        /// With ParentId null the component is top-level. Sequence starts at 0 and ReadOnly at
        /// false.
        /// </summary>
        public Component()
        {
            Lead = null;
            Name = string.Empty;
            Description = string.Empty;
        }

        /// <summary>
        /// No validation is done here, so an empty Name is accepted.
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
