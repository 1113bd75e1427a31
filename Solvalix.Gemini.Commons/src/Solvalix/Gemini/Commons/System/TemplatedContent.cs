/*
 * Stores a named text response with project, area and group lists. Each list is kept as a
 * pipe-delimited string in a protected property and read or written only through Get and Set
 * methods. An empty project list means the content applies to every project.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Commons.System
{
    [Serializable]
    public class TemplatedContent : BaseEntity
    {
        public TemplatedContent()
        {
            Name = string.Empty;
            Response = string.Empty;
            AssociatedProjects = string.Empty;
        }

        public string Name { get; set; }

        public string Response { get; set; }

        protected string AssociatedProjects { get; set; }

        public List<int> GetAssociatedProjects()
        {
            return AssociatedProjects.ToIntList('|', true);
        }

        public void SetAssociatedProjects(List<int> projects)
        {
            AssociatedProjects = projects.ToDelimited("|");
        }

        /// <summary>
        /// An empty list counts as all projects. With "4|7" stored, project 7 gives true and
        /// project 9 false; with nothing stored, any id gives true.
        /// </summary>
        public bool IsForProject(int projectId)
        {
            List<int> projects = GetAssociatedProjects();

            if (projects.Count == 0)
            {
                return true;
            }

            return projects.Contains(projectId);
        }

        public bool IsAllProjects()
        {
            return GetAssociatedProjects().Count == 0;
        }

        protected string AssociatedAreas { get; set; }

        public List<ETemplateAssociatedAreas> GetAssociatedAreas()
        {
            List<int> associatedAreas = AssociatedAreas.ToIntList('|', true);
            return associatedAreas.Cast<ETemplateAssociatedAreas>().ToList();
        }

        /// <summary>
        /// The stored areas as one flags value (All when none is stored); a template stored for one
        /// area gives exactly that area.
        /// </summary>
        public ETemplateAssociatedAreas AssociatedArea
        {
            // Starts from All and ORs in each stored area, so the result always keeps every bit of
            // All. With nothing stored, it is All itself.
            get { return GetAssociatedAreas().Aggregate(ETemplateAssociatedAreas.All, (all, area) => all | area); }
        }

        public void SetAssociatedAreas(IEnumerable<ETemplateAssociatedAreas> areas)
        {
            // Areas are stored as their integer values and read back by GetAssociatedAreas through
            // Cast, so both directions rely on an int-based enum.
            AssociatedAreas = areas.Cast<int>().ToDelimited("|");
        }

        protected string GroupsCanUse { get; set; }

        public List<int> GetGroupsCanUse()
        {
            return GroupsCanUse.ToIntList('|', true);
        }

        public void SetGroupsCanUse(List<int> groups)
        {
            GroupsCanUse = groups.ToDelimited("|");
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
