/*
 * Response form of a TemplatedContent that adds associated projects as DTOs, associated areas and
 * viewing groups. The constructor starts these lists empty and leaves filling them to the caller.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Commons.Dto.System
{
    public class TemplatedContentResponseDto : BaseDto
    {
        public new TemplatedContent Entity
        {
            get
            {
                return (TemplatedContent)base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public List<ProjectDto> AssociatedProjects { get; set; }

        public List<ETemplateAssociatedAreas> AssociatedAreas { get; set; }

        public List<ProjectGroup> GroupsCanView { get; set; }

        public TemplatedContentResponseDto(TemplatedContent entity) : base(entity)
        {
            AssociatedAreas = new List<ETemplateAssociatedAreas>();
            AssociatedProjects = new List<ProjectDto>();
            GroupsCanView = new List<ProjectGroup>();
        }

        /// <summary>
        /// Name and Id read straight through Entity, so they throw NullReferenceException when no
        /// entity is held.
        /// </summary>
        public string Name { get { return Entity.Name; } }

        public int Id { get { return Entity.Id; } }
    }
}
