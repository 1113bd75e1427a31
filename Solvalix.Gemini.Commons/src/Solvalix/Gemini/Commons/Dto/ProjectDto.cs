/*
 * Wraps a Project for transport and orders projects by name. Entity keeps the project in the base
 * class's storage and is serialised under the JSON name "BaseEntity". The untyped Compare and both
 * CompareTo methods all reach the typed Compare, so every sorting route gives the same order.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class ProjectDto : BaseDto, IComparer<ProjectDto>, global::System.Collections.IComparer, IComparable<ProjectDto>, IComparable
    {
        /// <summary>
        /// Wrapped project entity.
        /// </summary>
        [JsonProperty("BaseEntity")]
        public new Project Entity
        {
            // The getter casts whatever the base class holds, so it throws if the base entity was
            // set to something other than a Project.
            get { return (Project) base.Entity; }
            set { base.Entity = value; }
        }

        public ProjectDto(Project project)
        {
            Entity = project;
            HomePageUrl = String.Empty;
            Template = new InstalledProjectTemplate();
            DefaultValues = new DefaultValuesList();
            Label = string.Empty;
            Permissions = null;
        }

        public ProjectDto() : this(new Project())
        {
        }

        public InstalledProjectTemplate Template { get; set;  }
        public string HomePageUrl { get; set; }

        public DefaultValuesList DefaultValues { get; set; }

        public string Label { get; set; }

        public PermissionSetDto Permissions { get; set; }

        public int Compare(object x, object y)
        {
            return Compare(x as ProjectDto, y as ProjectDto);
        }

        public int Compare(ProjectDto x, ProjectDto y)
        {
            // A null x returns 1 before y is checked, so nulls sort last, and two nulls also give
            // 1.
            if (x == null)
            {
                return 1;
            }

            return y == null ? -1 : x.Entity.Name.CompareTo(y.Entity.Name);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as ProjectDto);
        }

        public int CompareTo(ProjectDto other)
        {
            return Compare(this, other);
        }

        public class DefaultValuesList : List<ProjectDefaultValues>
        {
            public DefaultValuesList()
            {
            }

            public DefaultValuesList(int capacity) : base(capacity)
            {

            }

            /// <summary>
            /// Keyed by TypeId, not position: get returns the first match or the default value, and
            /// set replaces only an existing match, so an unknown key is ignored rather than added.
            /// </summary>
            public new ProjectDefaultValues this[int? typeId]
            {
                get { return  Find(c => c.TypeId == typeId); }
                set { int index = FindIndex(c => c.TypeId == typeId); if (index != -1) { base[index] = value; } }
            }
        }
    }
}
