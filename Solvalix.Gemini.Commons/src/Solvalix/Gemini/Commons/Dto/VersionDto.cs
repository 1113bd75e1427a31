/*
 * Wraps a Version entity with its project, hierarchy depth and parent name, and orders versions by
 * the entity's Sequence. The object-typed comparison methods cast their arguments and pass them to
 * the typed Compare. Nulls and non-version objects sort after real versions.
 */
namespace Solvalix.Gemini.Commons.Dto
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using Solvalix.Foundation.Commons.Dto;
    using Solvalix.Gemini.Commons.Entity;
    using Newtonsoft.Json;

    public class VersionDto : BaseDto, IComparer<VersionDto>, IComparer, IComparable<VersionDto>, IComparable
    {

        public ProjectDto Project { get; set; }

        public int HierarchyLevel { get; set; }

        public string ParentVersionName { get; set; }

        [JsonProperty("BaseEntity")]
        public new Commons.Entity.Version Entity
        {
            get
            {
                return (Commons.Entity.Version)base.Entity;
            }

            set
            {
                base.Entity = value;
            }
        }

        /// <summary>
        /// Entity is assigned again through the typed property after base(version).
        /// </summary>
        public VersionDto(Solvalix.Gemini.Commons.Entity.Version version, ProjectDto project) : base(version)
        {
            Entity = version;
            Project = project;
        }

        /// <summary>
        /// Starts with an empty Version and ProjectDto so Entity and Project are non-null.
        /// </summary>
        public VersionDto()
        {
            Entity = new Solvalix.Gemini.Commons.Entity.Version();
            Project = new ProjectDto();
        }

        public int Compare(object x, object y)
        {
            return Compare(x as VersionDto, y as VersionDto);
        }

        /// <summary>
        /// Nulls sort last: x null returns 1 (even when y is also null), y null returns -1;
        /// otherwise sequences 3 and 5 give a negative result.
        /// </summary>
        public int Compare(VersionDto x, VersionDto y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            return x.Entity.Sequence.CompareTo(y.Entity.Sequence);
        }

        /// <summary>
        /// An obj that is not a VersionDto becomes null and so ranks after this instance (-1).
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as VersionDto);
        }

        public int CompareTo(VersionDto other)
        {
            return Compare(this, other);
        }
    }
}
