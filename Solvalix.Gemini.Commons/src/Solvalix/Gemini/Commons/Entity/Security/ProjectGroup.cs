/*
 * Defines a security group entity that holds a name, a description, per-project memberships,
 * Active Directory group mappings and a list of interaction group ids. Memberships and mappings
 * live in protected backing lists that an ORM can persist. The public list properties hand out
 * copies, so changes must be made by assigning a whole list, or through Members2, which exposes
 * the stored list itself. Interaction groups are persisted as a single JSON string. The membership
 * filters treat a membership without a project as applying to every project.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity.Security
{
    [Serializable]
    [XmlInclude(typeof(ProjectGroup))]
    public class ProjectGroup : BaseEntity
    {
        /// <summary>
        /// Item visibility values besides a group id: the Everyone group, anyone (anonymous
        /// users too), and only the item's reporter, creator and resources.
        /// </summary>
        public const int EVERYONE = Constants.GlobalGroupEveryone;
        public const int ANONYMOUS = 0;
        public const int ASSIGNEECREATOR = -2;

        public String Name { get; set; }
        public String Description { get; set; }

        /// <summary>
        /// For persisting to DB using ORM
        /// </summary>
        protected IList<ProjectGroupMembership> Members_Persist { get; set; }

        public IList<ProjectGroupMembership> Members2
        {
            get
            {
                return Members_Persist;
            }
            set
            {
                Members_Persist = value;
            }
        }

        /// <summary>
        /// The getter builds a fresh copy on each call, so Members.Add changes nothing that is
        /// stored. The setter keeps the given list itself, not a copy. If the backing list were
        /// null, the getter would throw.
        /// </summary>
        public List<ProjectGroupMembership> Members
        {
            get
            {
                return new List<ProjectGroupMembership>(Members_Persist);
            }
            set
            {
                Members_Persist = value;
            }
        }

        protected IList<ActiveDirectoryGroupMapping> ADGroups_Persist { get; set; }

        public List<ActiveDirectoryGroupMapping> ADGroups
        {
            get
            {
                return new List<ActiveDirectoryGroupMapping>(ADGroups_Persist);
            }
            set
            {
                ADGroups_Persist = value;
            }
        }

        /// <summary>
        /// This is the ORM-facing form of InteractionGroups. Reading it serializes the list to
        /// JSON. Writing a string that has no value yields an empty list rather than null.
        /// </summary>
        protected String InteractionGroupsPersist
        {
            get
            {
                return InteractionGroups.ToJson();
            }
            set
            {
                InteractionGroups = value.HasValue() ? value.FromJson<List<int>>() : new List<int>();
            }
        }

        public List<int> InteractionGroups { get; set; }

        public IEnumerable<ProjectGroupMembership> MembersForProjects(List<int> projects)
        {
            // A membership with no project counts for every project. For example, with projects
            // [3, 5], memberships for project 5 or for no project are kept, and one for project 7
            // is dropped.
            return Members.Where(p => !p.ProjectId.HasValue || projects.Contains(p.ProjectId.Value));
        }

        public IEnumerable<ProjectGroupMembership> MembersForProject(int? projectId)
        {
            // Passing null keeps only memberships without a project, because the first test
            // already matches a null ProjectId.
            return Members.Where(p => !p.ProjectId.HasValue || p.ProjectId == projectId);
        }

        /// <summary>
        /// Each list is copied into a new one, but the membership and mapping objects are shared
        /// with the source group.
        /// </summary>
        public ProjectGroup(ProjectGroup clone)
        {
            this.Id = clone.Id;
            this.Name = clone.Name;
            this.Description = clone.Description;
            this.Members = new List<ProjectGroupMembership>(clone.Members);
            this.ADGroups = new List<ActiveDirectoryGroupMapping>(clone.ADGroups);
            this.InteractionGroups = new List<int>(clone.InteractionGroups);
        }

        public static ProjectGroup CloneWithoutMembers(ProjectGroup clone)
        {            
            return new ProjectGroup()
                    {
                        Id = clone.Id,
                        Name = clone.Name,
                        Description = clone.Description,
                        Members =  new List<ProjectGroupMembership>(),
                        ADGroups = new List<ActiveDirectoryGroupMapping>(clone.ADGroups),
                        InteractionGroups = new List<int>(clone.InteractionGroups)
                    };
        }

        public ProjectGroup ()
        {
            Name = String.Empty;
            Description = String.Empty;

            Members = new List<ProjectGroupMembership>();
            ADGroups = new List<ActiveDirectoryGroupMapping>();
            InteractionGroups = new List<int>();
        }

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
