/*
 * Wraps a PermissionSet with a text of associated projects. The parameterless constructor starts
 * from a new PermissionSet.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Commons.Dto
{
    public class PermissionSetDto : BaseDto
    {
        public string AssociatedProjects { get; set; }

        /// <summary>
        /// Typed cast over base.Entity, serialized as "BaseEntity". It throws InvalidCastException
        /// if the base holds another type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new PermissionSet Entity
        {
            get
            {
                return (PermissionSet) base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public PermissionSetDto() : base(new PermissionSet())
        {
        }

        public PermissionSetDto(PermissionSet entity) : base(entity)
        {
        }
    }
}
