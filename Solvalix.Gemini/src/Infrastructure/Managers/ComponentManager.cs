/*
 * Reads a project's components from the cache and converts each one to a DTO that carries its
 * project and its parent's name. The DTOs are then ordered as a depth-first tree: sorted roots,
 * each followed by its sorted descendants, with each child's HierarchyLevel one deeper than its
 * parent's. Create takes an unset sequence from the last entry of that ordered list. ToListItem
 * turns the ordered list into selectable items and puts GetHierachyLevel of each level in front of
 * the name.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Models;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ComponentManager : BaseManager<Component, ComponentDto, IComponents, IComponentCache>
    {
        /// <summary>
        /// Built once per instance, it shares this manager's cache and contexts and resolves each
        /// component's project during conversion.
        /// </summary>
        ProjectManager _projectManager;

        public ComponentManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext) { }

        public ComponentManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext, geminiContext.Components, cache.Components)
        {
            _projectManager = new ProjectManager(this);
        }

        protected override ComponentDto ConvertInternal(Component entity)
        {
            if (entity == null)
            {
                return null;
            }

            ProjectDto project = _projectManager.Get(entity.ProjectId);
                        
            ComponentDto dto = new ComponentDto(entity, project);
                      
            if (entity.ParentId != null)
            {
                // The cast relies on the HasValue check above, and the parent's name comes from
                // the component cache, not from the input list.
                dto.ParentComponentName = Cache.Components.Get((int)entity.ParentId).Name;
            }
            return dto;
        }

        public override List<ComponentDto> Convert(List<Component> entities)
        {
            List<ComponentDto> all = base.Convert(entities);

            List<ComponentDto> data = new List<ComponentDto>(all.Count);

            // Components with no parent start the tree; Sort uses ComponentDto's default ordering.
            List<ComponentDto> roots = all.FindAll(v => !v.Entity.ParentId.HasValue);
            roots.Sort();
            
            foreach (ComponentDto root in roots)
            {
                data.Add(root);
                // Each root's descendants follow it directly, giving a pre-order walk; a component
                // whose parent is absent from the input list is never reached and is left out of
                // the result.
                AddChildren(root,ref all, ref data);
            }

            return data;
        }

        public override ComponentDto Create(Component entity)
        {
            // ensure a priority is set
            if (entity.Sequence == 0)
            {
                // A Sequence of 0 means unset: if the project's components, in tree order, end
                // with one whose Sequence is 4, the new one gets 5; with no components it stays 1.
                // Last() is the last in tree order, which need not hold the highest sequence.
                entity.Sequence = 1;
                List<ComponentDto> all = GetProjectsComponents(entity.ProjectId);

                if (all.Count > 0)
                {
                    entity.Sequence = all.Last().Entity.Sequence + 1;
                }
            }

            return base.Create(entity);
        }

        public List<ComponentDto> GetProjectsComponents(int projectId, bool addNone = false)
        {
            return GetProjectsComponents(new List<int> { projectId }, addNone);
        }

        public List<ComponentDto> GetProjectsComponents(List<int> selectedProjects, bool addNone = false)
        {
            List<ComponentDto> components = Convert(Cache.Components.FindAll(c => selectedProjects.Contains(c.ProjectId)));

            if (addNone)
            {
                // The placeholder component has no Id set, so ToListItem gives it an empty ItemId.
                ComponentDto none = new ComponentDto(new Component() { Name = GetResource(ResourceKeys.None) }, new ProjectDto());
                components.Insert(0, none);
            }

            return components;
        }

        private void AddChildren(ComponentDto component, ref List<ComponentDto> all, ref List<ComponentDto> data)
        {
            // Scans the whole list for direct children on every call, so the cost grows with list
            // size times visited nodes.
            List<ComponentDto> children = all.FindAll(c => c.Entity.ParentId.HasValue && c.Entity.ParentId.Value == component.Entity.Id);

            if (children.Count > 0)
            {
                children.Sort();

                foreach (ComponentDto child in children)
                {
                    // A root at level L gives its children L+1 and its grandchildren L+2.
                    child.HierarchyLevel = component.HierarchyLevel + 1;
                    data.Add(child);
                    AddChildren(child, ref all, ref data);
                }
            }
        }

        public List<ListItem> ToListItem(List<ComponentDto> components, List<int> selected, bool includeLocked)
        {
            List<ListItem> data = new List<ListItem>(components.Count);

            foreach (ComponentDto dto in components)
            {
                // A read-only component is kept only when includeLocked is set or it is already
                // selected, so an existing choice still shows.
                if (includeLocked || !dto.Entity.ReadOnly || selected.Contains(dto.Entity.Id))
                {
                    // Id 0, as on the none placeholder, becomes an empty ItemId.
                    data.Add(new ListItem { ItemId = dto.Entity.Id == 0 ? string.Empty : dto.Entity.Id.ToString(), ItemText = GetHierachyLevel(dto.HierarchyLevel) + dto.Entity.Name, ItemLabel = dto.Entity.Description, IsSelected = selected.Contains(dto.Entity.Id) });
                }
            }

            return data;
        }
    }
}
