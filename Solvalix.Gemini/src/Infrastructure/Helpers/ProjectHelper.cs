/*
 * Puts a placeholder entry with Id 0 at the front of a project list or label list. The list passed
 * in is changed in place, and the same list is returned.
 */
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ProjectHelper
    {
        public static List<ProjectDto> AddEmptyProject(List<ProjectDto> projects, string emptyStringValue = "")
        {
            // "Entity = { ... }" sets members on the existing Entity object, so this throws
            // NullReferenceException if ProjectDto does not create Entity itself.
            ProjectDto dto = new ProjectDto { Entity = { Id = 0, Code = string.Empty, Name = emptyStringValue } };
            projects.Insert(0, dto);

            return projects;
        }

        public static List<ProjectLabelDto> AddEmptyLabel(List<ProjectLabelDto> labels, string none)
        {
            labels.Insert(0, new ProjectLabelDto(new ProjectLabel { Id = 0, Name = "<" + none + ">" }));

            return labels;
        }
    }
}
