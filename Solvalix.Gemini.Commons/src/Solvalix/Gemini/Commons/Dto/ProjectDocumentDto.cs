/*
 * Wraps a ProjectDocument and holds child document DTOs, forming a tree. Both constructors start
 * SubDocuments empty.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Dto
{
    public class ProjectDocumentDto : BaseDto
    {
        public List<ProjectDocumentDto> SubDocuments { get; set; }

        /// <summary>
        /// Typed cast over base.Entity, serialized under the JSON name "BaseEntity".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BaseEntity")]
        public new ProjectDocument Entity
        {
            get
            {
                return (ProjectDocument) base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public ProjectDocumentDto(ProjectDocument entity) : base(entity)
        {
            Entity = entity;
            SubDocuments = new List<ProjectDocumentDto>();
        }

        public ProjectDocumentDto() : this(new ProjectDocument())
        {
        }
    }
}
