/*
 * Wraps a project label together with a list of projects and orders labels by name through one
 * typed Compare.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class ProjectLabelDto : BaseDto, IComparer<ProjectLabelDto>, IComparer, IComparable<ProjectLabelDto>, IComparable
    {
        /// <summary>
        /// Starts as an empty list in the entity constructor but stays null after the parameterless
        /// one, so callers using that constructor must assign it.
        /// </summary>
        public List<Project> Projects { get; set; }

        [JsonProperty("BaseEntity")]
        public new ProjectLabel Entity { get => (ProjectLabel)base.Entity; set => base.Entity = value; }

        public ProjectLabelDto(ProjectLabel label) : base(label)
        {
            Entity = label;
            Projects = new List<Project>();
        }

        public ProjectLabelDto() : base(new ProjectLabel())
        {
        }

        public int Compare(object x, object y)
        {
            return Compare(x as ProjectLabelDto, y as ProjectLabelDto);
        }

        /// <summary>
        /// Nulls sort last; otherwise names compare culture-sensitively, and x's name must be
        /// non-null.
        /// </summary>
        public int Compare(ProjectLabelDto x, ProjectLabelDto y)
        {
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Entity.Name.CompareTo(y.Entity.Name);
        }

        /// <summary>
        /// Objects that are not labels become null and sort after this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as ProjectLabelDto);
        }

        public int CompareTo(ProjectLabelDto other)
        {
            return Compare(this, other);
        }
    }
}
